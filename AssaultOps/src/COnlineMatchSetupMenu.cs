/*
 * Lobby for an online session, showing match settings, the player list and start or join controls.
 * Only the host can edit settings. Each Update drains messages queued for the first local player
 * and updates the in-progress display. At most about every 800 ms it also refreshes player names
 * and leaves if the session has ended. The host broadcasts level setup whenever a setting spinner
 * changes, and broadcasts StartMatch when starting. Clients apply received settings to their
 * spinners and start when told to. Character setup goes to all players when the character setup
 * menu closes.
 */
using System.Text;
using Engine;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Games;
using Engine.Physics;
using Engine.Online;
using Engine.Online.API;
using Engine.Audio;
using Engine.Graphics;
using Engine.Graphics.API;

namespace TaskForce
{
    #region COnlineMatchSetupMenu

    public class COnlineMatchSetupMenu : CMatchSetupMenu
    {
        #region Constructors

        public COnlineMatchSetupMenu(CLayerParams param)
            : base(param) { }

        #endregion

        #region Member Variables

        /// <summary>
        /// Time accumulated since the last player-list refresh. It is cleared on open and at each
        /// refresh.
        /// </summary>
        private TTime mRefreshTimer;

        #endregion

        #region Properties

        private ISession Session
        {
            get { return SessionManager.Session; }
        }

        private bool OptionsScreenIsOpen
        {
            get { return LayerManager.LayerIsOpen("OptionsScreen"); }
        }

        #endregion

        #region CMatchSetupMenu Members

        protected override void OnOpen(object param)
        {
            ISession session = this.Session;
            // With no session all three flags are false, so host controls stay hidden and joining
            // is off.
            bool isHost = (session != null) && (session.IsHost);
            bool isXboxLive = (session != null) && (session.IsXboxLive);
            bool isPlaying = (session != null) && (session.IsPlaying);

            HideWindow("GameInProgress", true);

            HideWindow("Invite", !isXboxLive);

            // Exactly one of the two footers is shown, depending on whether the session is an
            // XboxLive one.
            HideWindow("FooterABX", !isXboxLive);
            HideWindow("FooterAB", isXboxLive);

            RegisterButtonCallback("JoinMatch", OnJoinMatchInProgress);
            RegisterSpinnerCallback("SessionType", OnSessionTypeSelection);
            RegisterSpinnerCallback("MatchType", OnMatchTypeSelection);

            if (session != null)
            {
                session.LocalPlayersReady = true;       // Avoid issues with multiple controllers
            }

            // The visibility and enable states set below come after the base open, so they are the
            // ones in effect once OnOpen returns.
            base.OnOpen(param);

            HideWindow("StartMatch", !isHost);
            // JoinMatch is visible only to a client while a game is in progress. The enable test
            // on the next line is the same as !isHost && isPlaying.
            HideWindow("JoinMatch", isHost || !isPlaying);

            EnableButton("JoinMatch", isHost ? false : isPlaying);

            HideWindow("SessionType", !isHost);
            HideWindow("MatchType", false);
            HideWindow("Difficulty", true);

            EnableButton("SessionType", isHost);
            EnableButton("MatchType", isHost);
            EnableButton("TimeLimit", isHost);
            EnableButton("ScoreLimit", isHost);

            ResetFocus();

            RefreshPlayersList();
            mRefreshTimer.Clear();
        }

        /// <summary>
        /// Switches the menu to the host layout, matching what OnOpen sets for a host. It leaves
        /// the footers and the "Invite" window alone.
        /// </summary>
        public void OnHostChanged()
        {
            HideWindow("StartMatch", false);
            HideWindow("JoinMatch", true);

            HideWindow("SessionType", false);

            EnableButton("SessionType", true);
            EnableButton("MatchType", true);
            EnableButton("TimeLimit", true);
            EnableButton("ScoreLimit", true);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            // Clear all callbacks
            RegisterButtonCallback("JoinMatch", null);
            RegisterSpinnerCallback("SessionType", null);
            RegisterSpinnerCallback("MatchType", null);

            base.OnClose(closingAllLayers);
        }

        /// <summary>
        /// base.OnCancel is not called here. It runs only after the player confirms, through
        /// OnConfirmQuitSession.
        /// </summary>
        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            // Cancel button = quit session
            LayerManager.OpenLayer("QuitSessionDialog", new CDialogParams(OnConfirmQuitSession, null));
        }

        protected override void OnXButtonPressed(TAction action, EControllerId controllerId)
        {
            base.OnXButtonPressed(action, controllerId);

            ISession session = this.Session;
            IController controller = ControllerManager.GetActiveController(0);
            // The invite dialog opens only for an XboxLive session, for the player index of
            // controller 0.
            if (session != null && session.IsXboxLive && controller != null)
            {
                CPlatform.ShowInviteDialog(controller.PlayerIndex);
            }
        }

        /// <summary>
        /// Leaves as if the quit had been confirmed, with no dialog.
        /// </summary>
        public void OnSessionEnded()
        {
            OnConfirmQuitSession();
        }

        #endregion

        #region Private Interface

        /// <summary>
        /// Walks labels "Player1Name", "Player2Name" and onward until one is missing. Each label is
        /// cleared, then filled with the name of the session player at the same index. Example: 4
        /// labels and 2 players leave labels 3 and 4 blank, and the loop ends at the failed
        /// "Player5Name" lookup.
        /// </summary>
        public void RefreshPlayersList()
        {
            // Reload most current player names from network session.
            bool endOfList = false;
            int playerId = 0;
            while (!endOfList)
            {
                endOfList = true;

                // Get next player label
                string labelId = "Player" + (playerId + 1).ToString();
                CLabel playerLabel = GetWindow(labelId + "Name") as CLabel;

                // If there is another label left, get next player name
                if (playerLabel != null)
                {
                    endOfList = false;
                    playerLabel.Text = null;

                    // Get next player
                    ISession session = this.Session;
                    if ((session != null) && (playerId < session.AllPlayersCount))
                    {
                        IPlayer player = session.GetPlayerByIndex(playerId);
                        if (player != null)
                        {
                            playerLabel.Text = new StringBuilder(player.Name);
                        }
                    }
                }

                playerId += 1;
            }
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            // Queued messages are handled before the display update in the same frame, so a
            // StartMatch acts before the next refresh.
            ReceiveMessages();

            UpdateGameInProgressDisplay();

            mRefreshTimer += elapsed;
            // The refresh and the ended-session check happen only once the timer passes 800
            // milliseconds, not every frame.
            if (mRefreshTimer.Milliseconds > 800)
            {
                mRefreshTimer.Clear();

                RefreshPlayersList();

                ISession session = this.Session;
                if ((session != null) && (session.HasEnded))
                {
                    OnSessionEnded();
                }
            }
        }

        /// <summary>
        /// Runs every frame, so the JoinMatch state follows the session rather than only the state
        /// at open. Clients refresh focus because JoinMatch can appear or vanish under them.
        /// </summary>
        private void UpdateGameInProgressDisplay()
        {
            ISession session = this.Session;
            bool isPlaying = (session != null) && (session.IsPlaying);
            bool isHost = (session != null) && (session.IsHost);

            HideWindow("GameInProgress", !isPlaying);
            HideWindow("JoinMatch", isHost || !isPlaying);

            EnableButton("JoinMatch", isHost ? false : isPlaying);

            if (!isHost)
            {
                RefreshFocus();
            }
        }

        protected override void OnStartMatch()
        {
            ISession session = this.Session;
            if (session != null)
            {
                if (session.IsHost)
                {
                    // A host alone in the session gets a dialog whose confirm path still starts
                    // the match. Example: AllPlayersCount 1 opens "NotEnoughPlayersDialog". A null
                    // session does nothing.
                    if (session.AllPlayersCount > 1)
                    {
                        OnConfirmStartMatch();
                    }
                    else
                    {
                        LayerManager.OpenLayer("NotEnoughPlayersDialog", new CDialogParams(OnConfirmStartMatch, null));
                    }
                }
                else
                {
                    // Clients reach this branch when a received StartMatch message calls
                    // OnStartMatch.
                    OnConfirmStartMatch();
                }
            }
        }

        private void OnConfirmStartMatch()
        {
            ISession session = this.Session;
            // The host broadcasts StartMatch and then starts the game. Every caller, host or
            // client, then runs the base start.
            if ((session != null) && (session.IsHost))
            {
                // Tell all clients to go to character setup menu
                session.SendMessageToAllPlayers(0, new CMessage((int)EPredefinedMessage.StartMatch, true, true, false));

                // Hosting player starts game
                session.StartGame();
            }

            base.OnStartMatch();
        }

        private void OnJoinMatchInProgress()
        {
            ISession session = this.Session;
            // The join message is sent only by a client while a game is playing. The base start
            // below runs in any case.
            if (session != null && !session.IsHost && session.IsPlaying)
            {
                // Tell host that the local player wishes to join the game
                IPlayer localPlayer = session.FirstLocalPlayer;
                if (localPlayer != null)
                {
                    CPlayerJoinedMessage playerJoinedMessage = new CPlayerJoinedMessage()
                        {
                            SenderId = localPlayer.Id
                        };
                    session.SendMessageToAllPlayers(0, playerJoinedMessage);
                }
            }

            // Clearing the callback means a second press of JoinMatch does nothing.
            RegisterButtonCallback("JoinMatch", null);
            base.OnStartMatch();
        }

        private void OnSessionTypeSelection(CSpinner spinner, int spinnerValue)
        {
            ISession session = this.Session;
            if (session != null)
            {
                // Spinner value 0 makes the session public, and any other value makes it private.
                session.IsPublic = (spinnerValue == 0);
            }
        }

        private void OnConfirmQuitSession()
        {
            // The base cancel runs with a default action and controller 0, and then the session is
            // disconnected.
            base.OnCancel(default(TAction), 0);
            SessionManager.Disconnect();
        }

        protected override void OnOpenCharacterSetupMenu()
        {
            base.OnOpenCharacterSetupMenu();
        }

        protected override void OnCloseCharacterSetupMenu()
        {
            base.OnCloseCharacterSetupMenu();

            // Broadcast character setup message
            SendCharacterSetupMessage(null);
        }

        protected override void OnMatchTypeSelection(CSpinner spinner, int spinnerValue)
        {
            base.OnMatchTypeSelection(spinner, spinnerValue);

            // Broadcast level setup message
            SendLevelSetupMessage(null);
        }

        protected override void OnTimeLimitSelection(CSpinner spinner, int spinnerValue)
        {
            base.OnTimeLimitSelection(spinner, spinnerValue);

            // Broadcast level setup message
            SendLevelSetupMessage(null);
        }

        protected override void OnScoreLimitSelection(CSpinner spinner, int spinnerValue)
        {
            base.OnScoreLimitSelection(spinner, spinnerValue);

            // Broadcast level setup message
            SendLevelSetupMessage(null);
        }
        #endregion

        #region Network Messages

        /// <summary>
        /// Drains every queued message of the first local player. It returns true whenever a
        /// session exists, even if there was no local player.
        /// </summary>
        private bool ReceiveMessages()
        {
            ISession session = this.Session;
            if (session != null)
            {
                IPlayer localPlayer = session.FirstLocalPlayer;
                if (localPlayer != null)
                {
                    while (localPlayer.MessagesAvailable)
                    {
                        CMessage msg = localPlayer.RetrieveMessage();
                        if (msg != null)
                        {
                            if (msg.Code == (int)EPredefinedMessage.StartMatch)
                            {
                                // Received start match message
                                // Ignore the message if option screen is open
                                if (CharacterSetupScreenIsOpen || OptionsScreenIsOpen)
                                    continue;
                                else
                                    OnStartMatch();
                            }
                            else if (msg.Code == (int)EPredefinedMessage.LevelSetup)
                            {
                                // Received level setup message
                                OnLevelSetupMessage(msg as CLevelSetupMessage);
                            }
                            else if (msg.Code == (int)EPredefinedMessage.CharacterSetup)
                            {
                                // Received character setup message
                                OnCharacterSetupMessage(msg as CCharacterSetupMessage);
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        private void OnLevelSetupMessage(CLevelSetupMessage msg)
        {
            if (msg != null)
            {
                SetSpinnerValue("MatchType", msg.MatchType);
                SetSpinnerValue("TimeLimit", msg.TimeLimit);
                SetSpinnerValue("ScoreLimit", msg.ScoreLimit);

                // The base handlers are called directly rather than the overrides, so applying
                // received settings does not broadcast them again.
                base.OnMatchTypeSelection(GetWindow("MatchType") as CSpinner, msg.MatchType);
                base.OnTimeLimitSelection(GetWindow("TimeLimit") as CSpinner, msg.TimeLimit);
                base.OnScoreLimitSelection(GetWindow("ScoreLimit") as CSpinner, msg.ScoreLimit);

                // Clients should set the match's time and score limit regardless of what the UI says. 
                // When hosting, the app uses the settings in the sessions options
                ISession session = this.Session;
                // Placed after the base handlers, so for a client these zeroed limits are the last
                // values written.
                if ((this.GameMode != null) && (session != null) && (!session.IsHost))
                {
                    this.GameMode.LevelTimeLimit = new TTime();
                    this.GameMode.LevelScoreLimit = 0;
                }
            }
        }

        public void SendLevelSetupMessage(IPlayer destPlayer)
        {
            ISession session = this.Session;
            // Only the host sends level setup. A null destPlayer means all players.
            if ((session != null) && (session.IsHost))
            {
                CLevelSetupMessage levelSetupMessage = new CLevelSetupMessage()
                {
                    MatchType = GetSpinnerValue("MatchType"),
                    TimeLimit = GetSpinnerValue("TimeLimit"),
                    ScoreLimit = GetSpinnerValue("ScoreLimit")
                };

                if (destPlayer != null)
                {
                    session.SendMessageToPlayer(0, levelSetupMessage, destPlayer);
                }
                else
                {
                    // Send to all players
                    session.SendMessageToAllPlayers(0, levelSetupMessage);
                }
            }
        }

        private void OnCharacterSetupMessage(CCharacterSetupMessage msg)
        {
            if (msg != null)
            {
                // Update remote player's character
                ISession session = SessionManager.Session;
                // Setup for an unknown player id, or for a player whose CustomData is not
                // CRemotePlayerProperties, is ignored.
                IPlayer player = (session != null) ? session.GetPlayerById(msg.PlayerId) : null;
                if (player != null)
                {
                    CRemotePlayerProperties rpp = player.CustomData as CRemotePlayerProperties;
                    if (rpp != null)
                    {
                        rpp.AvatarDescription = msg.AvatarDescription;
                        rpp.CharacterTemplateIndex = msg.CharacterTemplateIndex;
                        rpp.Team = msg.Team;
                    }
                }
            }
        }

        public void SendCharacterSetupMessage(IPlayer destPlayer)
        {
            ISession session = this.Session;
            IController controller = ControllerManager.GetActiveController(0);
            // Nothing is sent unless there is a session, controller 0 with CProfileData, and a
            // first local player.
            if ((session != null) && (controller != null))
            {
                CProfileData profileData = controller.ProfileData as CProfileData;
                IPlayer localPlayer = session.FirstLocalPlayer;
                if ((profileData != null) && (localPlayer != null))
                {
                    CCharacterSetupMessage charSetupMessage = new CCharacterSetupMessage()
                    {
                        PlayerId = localPlayer.Id,
                        AvatarDescription = controller.Avatar,
                        CharacterTemplateIndex = profileData.CharacterIndex,
                        Team = 0            // Letting only the host decide which team each character is
                    };

                    if (destPlayer != null)
                    {
                        // Send to single player
                        session.SendMessageToPlayer(0, charSetupMessage, destPlayer);
                    }
                    else
                    {
                        // Send to all players
                        session.SendMessageToAllPlayers(0, charSetupMessage);
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
