// Plain stand-in for the unavailable engine: online sessions, kept inside the process. Hosting makes a session with the
// local player; other machines' players and sessions only come from a test's calls.
using System;
using System.Collections.Generic;
using Engine.Gui;
using Engine.Input;
using Microsoft.Xna.Framework.Input;

namespace Engine.Online
{
    #region CMessage

    public class CMessage
    {
        public CMessage()
        {
        }

        public CMessage(int code, bool reliable, bool inOrder, bool toSelf)
        {
            Code = code;
            mToSelf = toSelf;
        }

        public int Code { get; internal set; }
        public byte SenderId { get; set; }

        internal bool ToSelf { get { return mToSelf; } }

        private bool mToSelf;
    }

    #endregion

    public interface IPlayer
    {
        byte Id { get; }
        string Name { get; }
        bool IsLocal { get; }
        object CustomData { get; set; }
        bool MessagesAvailable { get; }
        CMessage RetrieveMessage();
    }

    public interface ISession
    {
        bool IsHost { get; }
        bool IsPlaying { get; }
        bool IsXboxLive { get; }
        bool HasEnded { get; }
        bool IsPublic { get; set; }
        bool LocalPlayersReady { get; set; }
        int AllPlayersCount { get; }
        IPlayer FirstLocalPlayer { get; }
        IPlayer GetPlayerByIndex(int index);
        IPlayer GetPlayerById(byte id);
        void StartGame();
        void EndGame();
        void SendMessageToAllPlayers(int channel, CMessage message);
        void SendMessageToPlayer(int channel, CMessage message, IPlayer player);
    }

    public interface ISessionEventHandler
    {
        void OnPlayerJoinedSession(IPlayer player, ISession session);
        void OnPlayerLeftSession(IPlayer player, ISession session);
        void OnGameStarted(ISession session);
        void OnGameEnded(ISession session);
        void OnSessionEnded(ISession session);
        void OnSessionUpdate(TTime elapsed, ISession session);
        void OnHostChanged(ISession session);
        void OnJoinInvited();
    }

    public interface IInvitationHandler
    {
        void OnInvitationAccepted();
    }

    #region CPlayer

    // A player of a session. A local player's messages are those it received; a remote player's, those sent to it.
    public class CPlayer : IPlayer
    {
        internal CPlayer(byte id, string name, bool isLocal)
        {
            Id = id;
            Name = name;
            IsLocal = isLocal;
        }

        public byte Id { get; private set; }
        public string Name { get; private set; }
        public bool IsLocal { get; private set; }
        public object CustomData { get; set; }
        public bool MessagesAvailable { get { return mMessages.Count > 0; } }

        public CMessage RetrieveMessage()
        {
            return mMessages.Count > 0 ? mMessages.Dequeue() : null;
        }

        internal void Deliver(CMessage message)
        {
            mMessages.Enqueue(message);
        }

        private Queue<CMessage> mMessages = new Queue<CMessage>();
    }

    #endregion

    #region CSession

    // A session inside the process: its players, state and event handler.
    public class CSession : ISession
    {
        internal CSession(bool xboxLive, bool isHost, string hostName, int version)
        {
            IsXboxLive = xboxLive;
            IsHost = isHost;
            HostName = hostName;
            Version = version;
        }

        public bool IsHost { get; internal set; }
        public bool IsPlaying { get; private set; }
        public bool IsXboxLive { get; private set; }
        public bool HasEnded { get; private set; }
        public bool IsPublic { get; set; }
        public bool LocalPlayersReady { get; set; }
        public int AllPlayersCount { get { return mPlayers.Count; } }
        public IPlayer FirstLocalPlayer { get { return mPlayers.Find(p => p.IsLocal); } }

        internal string HostName { get; private set; }
        internal int Version { get; private set; }
        internal ISessionEventHandler EventHandler { get; set; }

        public IPlayer GetPlayerByIndex(int index)
        {
            return index >= 0 && index < mPlayers.Count ? mPlayers[index] : null;
        }

        public IPlayer GetPlayerById(byte id)
        {
            return mPlayers.Find(p => p.Id == id);
        }

        public void StartGame()
        {
            IsPlaying = true;
            if (EventHandler != null) EventHandler.OnGameStarted(this);
        }

        public void EndGame()
        {
            IsPlaying = false;
            if (EventHandler != null) EventHandler.OnGameEnded(this);
        }

        public void SendMessageToAllPlayers(int channel, CMessage message)
        {
            IPlayer local = FirstLocalPlayer;
            message.SenderId = local != null ? local.Id : (byte)0;
            foreach (CPlayer player in mPlayers.ToArray())
            {
                if (!player.IsLocal || message.ToSelf)
                {
                    player.Deliver(message);
                }
            }
        }

        public void SendMessageToPlayer(int channel, CMessage message, IPlayer player)
        {
            IPlayer local = FirstLocalPlayer;
            message.SenderId = local != null ? local.Id : (byte)0;
            CPlayer target = player as CPlayer;
            if (target != null)
            {
                target.Deliver(message);
            }
        }

        // Test only: a player of another machine joins.
        public IPlayer AddRemotePlayer(string name)
        {
            CPlayer player = new CPlayer(mNextId++, name, false);
            mPlayers.Add(player);
            if (EventHandler != null) EventHandler.OnPlayerJoinedSession(player, this);
            return player;
        }

        // Test only: a player of another machine leaves.
        public void RemoveRemotePlayer(IPlayer player)
        {
            mPlayers.Remove(player as CPlayer);
            if (EventHandler != null) EventHandler.OnPlayerLeftSession(player, this);
        }

        // Test only: a message from a remote player reaches the local player.
        public void ReceiveMessage(IPlayer sender, CMessage message)
        {
            message.SenderId = sender.Id;
            ((CPlayer)FirstLocalPlayer).Deliver(message);
        }

        // Test only: the host leaves and this machine becomes the host.
        public void MigrateHost()
        {
            IsHost = true;
            if (EventHandler != null) EventHandler.OnHostChanged(this);
        }

        // Test only: the host ends the whole session.
        public void EndSession()
        {
            HasEnded = true;
            IsPlaying = false;
            if (EventHandler != null) EventHandler.OnSessionEnded(this);
        }

        internal CPlayer AddLocalPlayer(string name)
        {
            CPlayer player = new CPlayer(mNextId++, name, true);
            mPlayers.Add(player);
            return player;
        }

        private List<CPlayer> mPlayers = new List<CPlayer>();
        private byte mNextId = 1;
    }

    #endregion

    #region CSessionsMenu

    // The sessions screen: found sessions as buttons Session1, Session2, ..., scrolled by Up/Down past the first or
    // last row; A joins the focused one, X hosts, Y refreshes, B goes back to the multiplayer menu.
    public class CSessionsMenu : CMenu
    {
        public class COpenParams
        {
            public bool XboxLive { get; set; }
            public bool JoinInvitedSession { get; set; }
        }

        public CSessionsMenu(CLayerParams param)
            : base(param)
        {
        }

        protected string XboxLiveTitleLabel { get; set; }
        protected string SystemLinkTitleLabel { get; set; }
        protected string StatusLabel { get; set; }
        protected string SessionInfoFormat { get; set; }
        protected int MaxPlayers { get; set; }
        protected int MaxLocalPlayers { get; set; }

        protected virtual ISessionEventHandler SessionEventHandler { get { return null; } }

        protected virtual void OpenOnlineGameModeLayer()
        {
        }

        protected virtual void OpenVersionMismatchDialog(bool olderVersion)
        {
        }

        protected virtual void ShowUpArrow(bool show)
        {
        }

        protected virtual void ShowDownArrow(bool show)
        {
        }

        protected virtual void ShowButtons(bool show)
        {
        }

        protected override void OnOpen(object param)
        {
            COpenParams openParams = param as COpenParams;
            mXboxLive = openParams != null && openParams.XboxLive;
            HideWindow(XboxLiveTitleLabel, !mXboxLive);
            HideWindow(SystemLinkTitleLabel, mXboxLive);
            for (int i = 1; GetWindow("Session" + i) != null; i++)
            {
                RegisterButtonCallback("Session" + i, OnJoin);
            }
            mFirstRow = 0;
            Refresh();
            base.OnOpen(param);
            ShowButtons(true);
            if (openParams != null && openParams.JoinInvitedSession && Engine.Online.API.SessionManager.InvitedSession != null)
            {
                Join(Engine.Online.API.SessionManager.InvitedSession);
            }
        }

        private void Refresh()
        {
            mSessions = Engine.Online.API.SessionManager.FoundSessions.FindAll(s => s.IsXboxLive == mXboxLive);
            int row = 1;
            for (; GetWindow("Session" + row) != null; row++)
            {
                CSession session = mFirstRow + row <= mSessions.Count ? mSessions[mFirstRow + row - 1] : null;
                HideWindow("Session" + row, session == null);
                HideWindow("Session" + row + "Info", session == null);
                if (session != null)
                {
                    ChangeLabelText("Session" + row + "Info", string.Format(SessionInfoFormat ?? "{0}", session.HostName,
                        session.AllPlayersCount, MaxPlayers, session.IsPublic ? "Open" : "", "v" + session.Version));
                }
            }
            ChangeLabelText(StatusLabel, mSessions.Count > 0 ? mSessions.Count + " sessions found" : "No sessions found");
            ShowUpArrow(mFirstRow > 0);
            ShowDownArrow(mSessions.Count > mFirstRow + row - 1);
            RefreshFocus();
            ShowButtons(true);
        }

        private void OnJoin()
        {
            int index = 0;
            for (int i = 1; GetWindow("Session" + i) != null; i++)
            {
                if (FocusedWindow == GetWindow("Session" + i))
                {
                    index = i - 1;
                }
            }
            if (mFirstRow + index < mSessions.Count)
            {
                Join(mSessions[mFirstRow + index]);
            }
        }

        // Up on the first row or Down on the last moves the list by one where there is more.
        internal override void HandleInput(CInputFrame input)
        {
            bool up = input.KeyPressed(Keys.Up) || input.ButtonPressed(Buttons.DPadUp);
            bool down = input.KeyPressed(Keys.Down) || input.ButtonPressed(Buttons.DPadDown);
            if (up && FocusedWindow == GetWindow("Session1") && mFirstRow > 0)
            {
                mFirstRow--;
                Refresh();
            }
            else if (down && FocusedWindow == GetWindow("Session" + CountRows("Session")) && mFirstRow + CountRows("Session") < mSessions.Count)
            {
                mFirstRow++;
                Refresh();
            }
            else
            {
                base.HandleInput(input);
            }
        }

        private void Join(CSession session)
        {
            if (session.Version != Engine.Online.API.SessionManager.Version)
            {
                OpenVersionMismatchDialog(session.Version < Engine.Online.API.SessionManager.Version);
                return;
            }
            Engine.Online.API.SessionManager.Join(session, SessionEventHandler);
            OpenOnlineGameModeLayer();
            CloseThisLayer();
            Engine.Online.API.SessionManager.AnnouncePlayers();
        }

        protected override void OnXButtonPressed(TAction action, EControllerId controllerId)
        {
            Engine.Online.API.SessionManager.Host(mXboxLive, SessionEventHandler);
            OpenOnlineGameModeLayer();
            CloseThisLayer();
            Engine.Online.API.SessionManager.AnnouncePlayers();
        }

        protected override void OnYButtonPressed(TAction action, EControllerId controllerId)
        {
            Refresh();
        }

        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            base.OnCancel(action, controllerId);
            Engine.Gui.API.LayerManager.OpenLayer("MultiplayerMenu", null);
        }

        private bool mXboxLive;
        private int mFirstRow;
        private List<CSession> mSessions = new List<CSession>();
    }

    #endregion
}

namespace Engine.Online.API
{
    #region SessionManager

    public static class SessionManager
    {
        // The game's version, compared with a found session's.
        internal const int Version = 1;

        public static ISession Session { get { return sSession; } }

        public static void Disconnect()
        {
            sSession = null;
        }

        internal static void Host(bool xboxLive, ISessionEventHandler handler)
        {
            sSession = new CSession(xboxLive, true, GamerTag, Version) { EventHandler = handler, IsPublic = true };
            sSession.AddLocalPlayer(GamerTag);
        }

        internal static void Join(CSession found, ISessionEventHandler handler)
        {
            sSession = found;
            found.EventHandler = handler;
            found.AddLocalPlayer(GamerTag);
            sFound.Remove(found);
        }

        // Tells the game of every player in the session it entered, the local player last.
        internal static void AnnouncePlayers()
        {
            for (int i = 0; sSession != null && sSession.EventHandler != null && i < sSession.AllPlayersCount; i++)
            {
                sSession.EventHandler.OnPlayerJoinedSession(sSession.GetPlayerByIndex(i), sSession);
            }
        }

        // Test only: a session hosted on another machine is found; its host is already in it.
        public static CSession AddFoundSession(string hostName, bool xboxLive, int version)
        {
            CSession session = new CSession(xboxLive, false, hostName, version) { IsPublic = true };
            session.AddRemotePlayer(hostName);
            sFound.Add(session);
            return session;
        }

        // Test only: the player accepts an invitation to a session; the game's invitation handler takes it.
        public static void AcceptInvitation(CSession session)
        {
            sInvited = session;
            if (InvitationHandler != null)
            {
                InvitationHandler.OnInvitationAccepted();
            }
            Engine.Gui.API.LayerManager.ProcessClosing();
        }

        internal static void Reset(string gamerTag, Engine.Online.IInvitationHandler invitationHandler)
        {
            GamerTag = gamerTag;
            InvitationHandler = invitationHandler;
            sSession = null;
            sInvited = null;
            sFound.Clear();
        }

        internal static string GamerTag { get; private set; }
        internal static IInvitationHandler InvitationHandler { get; private set; }
        internal static CSession InvitedSession { get { return sInvited; } }
        internal static List<CSession> FoundSessions { get { return sFound; } }

        private static CSession sSession;
        private static CSession sInvited;
        private static List<CSession> sFound = new List<CSession>();
    }

    #endregion
}
