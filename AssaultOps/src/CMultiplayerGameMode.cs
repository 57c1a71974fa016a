namespace TaskForce
{
    using Microsoft.Xna.Framework;

    using Engine;
    using Engine.Audio;
    using Engine.Games;
    using Engine.Games.Action;
    using Engine.Gui;
    using Engine.Input;
    using Engine.Online;
    using Engine.Physics;

    /// <summary>
    /// The multiplayer game mode.
    /// </summary>
    public class CMultiplayerGameMode : CGameMode, ISessionEventHandler
    {
        /// <summary>
        /// Initializes a new instance of the CMultiplayerGameMode class.
        /// </summary>
        public CMultiplayerGameMode(CLayerParams param)
            : base(param)
        {
            // Flags this mode as online as soon as it is built, before it is opened.
            this.IsOnlineMode = true;
            ParentMenuName = "MultiplayerMenu";
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        private ISession Session
        {
            // Read on every access rather than cached, so a session that is replaced or cleared
            // between calls is always seen. Callers must handle null.
            get { return API.SessionManager.Session; }
        }

        /// <summary>
        /// Gets the match setup menu.
        /// </summary>
        private COnlineMatchSetupMenu MatchSetupMenu
        {
            // Null if the layer is missing or is not a COnlineMatchSetupMenu, which is why every
            // use checks for null.
            get { return API.LayerManager.GetLayer("OnlineMatchSetupMenu") as COnlineMatchSetupMenu; }
        }

        /// <summary>
        /// Gets the notification window.
        /// </summary>
        private CNotificationWindow GetNotificationWindow()
        {
            // With no level parameters, falls back to the online notification layer. The result is
            // null if that layer is not a CNotificationWindow.
            string layerName = CurrentLevelParams != null
                                   ? CurrentLevelParams.NotificationLayerName
                                   : "OnlineNotificationWindow";
            CLayer layer = API.LayerManager.GetLayer(layerName);
            return layer as CNotificationWindow;
        }

        /// <summary>
        /// Opens this game mode.
        /// </summary>
        protected override void OnOpen(object param)
        {
            base.OnOpen(param);

            var session = this.Session;
            // Host status is taken once at open. After that, OnHostChanged is the only place that
            // raises it.
            this.IsOnlineHost = session != null && session.IsHost;
            // Passes this mode as the open parameter of the match setup menu.
            API.LayerManager.OpenLayer(this.MatchSetupMenu, this);
        }

        /// <summary>
        /// Closes this game mode.
        /// </summary>
        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        /// <summary>
        /// Updates this game mode.
        /// </summary>
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        /// <summary>
        /// Quits a level.
        /// </summary>
        public override void QuitLevel(bool closingAllLayers)
        {
            // Make sure we are not playing
            ISession session = this.Session;
            // A host ends the game for everyone. A client that is still playing only sends a
            // message to the other players and leaves the game running.
            if (session != null)
            {
                // End the session if hosting
                if (session.IsHost)
                    session.EndGame();
                else if (session.IsPlaying)
                    session.SendMessageToAllPlayers(0, new CMessage(307, true, false, true));
            }

            base.QuitLevel(closingAllLayers);

            // Close layers
            API.LayerManager.CloseLayer(this.GetNotificationWindow());
            API.LayerManager.CloseLayer("BlackScreen");

            // When every layer is being closed, a reopened setup menu would be closed again
            // straight away, so it is opened only on a normal quit.
            if (!closingAllLayers)
            {
                // Open match setup screen
                API.LayerManager.OpenLayer(this.MatchSetupMenu, this);
            }
        }


        #region ISessionEventHandler Members

        /// <summary>
        /// This function is called when a player has just joined a session.
        /// </summary>
        public void OnPlayerJoinedSession(IPlayer player, ISession session)
        {
            // A null player is ignored entirely, including the notification.
            if (player != null)
            {
                // Setup player data
                if (!player.IsLocal)
                    player.CustomData = new CRemotePlayerProperties();

                COnlineMatchSetupMenu matchSetupMenu = this.MatchSetupMenu;
                if (matchSetupMenu != null)
                {
                    // Refresh player list
                    matchSetupMenu.RefreshPlayersList();
                    if (session != null)
                    {
                        // Send various setup messages to the new player
                        if (session.IsHost && !player.IsLocal)
                            matchSetupMenu.SendLevelSetupMessage(player);
                        matchSetupMenu.SendCharacterSetupMessage(player.IsLocal ? null : player);
                    }
                }

                // Show a notification message
                CNotificationWindow notificationWindow = this.GetNotificationWindow();
                // Notifications are only added to an already open window. This handler never opens
                // it.
                if (notificationWindow != null && notificationWindow.IsOpen)
                    notificationWindow.AddNotification(player.Name + " has joined the session", 3000);
            }
        }

        /// <summary>
        /// This function is called when a player leaves a session.
        /// </summary>
        public void OnPlayerLeftSession(IPlayer player, ISession session)
        {
            // Refresh player list
            COnlineMatchSetupMenu matchSetupMenu = this.MatchSetupMenu;
            // The list is refreshed even when the player is null.
            if (matchSetupMenu != null)
                matchSetupMenu.RefreshPlayersList();

            // Remove character
            if (player != null)
                RemoveCharacter(player.Name);

            // Show a notification message
            CNotificationWindow notificationWindow = this.GetNotificationWindow();
            if (player != null && notificationWindow != null && notificationWindow.IsOpen)
                notificationWindow.AddNotification(player.Name + " has left the session", 3000);
        }

        /// <summary>
        /// This function is called when the game has started.
        /// </summary>
        public void OnGameStarted(ISession session)
        {
        }

        /// <summary>
        /// This function is called when the game has ended.
        /// </summary>
        public void OnGameEnded(ISession session)
        {
            if (session != null)
            {
                // Reset to true, matching what the setup menu does on open.
                session.LocalPlayersReady = true;
                // Only clients leave the level here. A host's QuitLevel would call EndGame again.
                if (!session.IsHost)
                    QuitLevel(false);
            }
        }

        /// <summary>
        /// This function is called when a session has ended.
        /// </summary>
        public void OnSessionEnded(ISession session)
        {
            // Open disconnect dialog
            API.LayerManager.OpenLayer("SessionDisconnectedDialog", null);

            // Session has ended while in the match setup screen
            COnlineMatchSetupMenu matchSetupMenu = this.MatchSetupMenu;
            // The setup menu's OnSessionEnded cancels the menu and disconnects.
            if (matchSetupMenu != null && matchSetupMenu.IsOpen)
                matchSetupMenu.OnSessionEnded();

            // Session has ended while in game session
            if (LevelActive)
                QuitLevel(false);
        }

        /// <summary>
        /// This function is called on session update.
        /// </summary>
        public void OnSessionUpdate(TTime elapsed, ISession session)
        {
        }

        /// <summary>
        /// This function is called when the host has changed.
        /// </summary>
        public void OnHostChanged(ISession session)
        {
            if (session != null)
            {
                // Did we got the host ?
                if (session.IsHost)
                {
                    // Only raised here, never cleared, when the host changes.
                    this.IsOnlineHost = true;

                    // Update the match setup menu
                    COnlineMatchSetupMenu matchSetupMenu = this.MatchSetupMenu;
                    if (matchSetupMenu != null)
                        matchSetupMenu.OnHostChanged();

                    // Show a notification message
                    CNotificationWindow notificationWindow = this.GetNotificationWindow();
                    if (notificationWindow != null && notificationWindow.IsOpen)
                        notificationWindow.AddNotification("You are the new host", 3000);
                }

                // Quit level
                if (LevelActive)
                    QuitLevel(false);
            }
        }

        /// <summary>
        /// This function is called when play is invited during join session.
        /// </summary>
        public void OnJoinInvited()
        {
        }

        #endregion
    }
}
