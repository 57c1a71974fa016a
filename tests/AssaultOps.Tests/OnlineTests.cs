/*
 * Drives the multiplayer menus and matches through a CGameRunner by feeding it scripts of key
 * names, empty strings and Action callbacks, then asserts on the text the runner returns and on
 * session state. Tests build scripts from shared fragments: Host reaches SystemLink and hosts,
 * Join adds a remote player with a character choice, and StartMatch leaves the setup menu. Actions
 * run between keys and act on the current CSession by adding players, delivering messages or
 * firing host events. SentToRemote drains what the game sent to mRemote, so Join must come before
 * any step that reads it.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.Games.Action;
using Engine.Logic.API;
using Engine.Online;
using Xunit;
using SessionManager = Engine.Online.API.SessionManager;

namespace TaskForce.Tests
{
    // The multiplayer half, behind the trial: the game is purchased with the stand-in's test-only call, and the test's
    // calls do what other machines would.
    public class OnlineTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own runner and the
        /// full version is purchased before its first Play.
        /// </summary>
        public OnlineTests()
        {
            mRunner = new CGameRunner();
            CPlatform.PurchaseFullVersion();
        }

        private CGameRunner mRunner;
        /// <summary>
        /// Set by Join and by Actions that add later players; SentToRemote and message Actions use
        /// whichever player was assigned last.
        /// </summary>
        private IPlayer mRemote;

        /// <summary>
        /// The as-cast yields null when there is no session or it is not a CSession, so tests only
        /// dereference this after hosting or joining.
        /// </summary>
        private static CSession Session { get { return SessionManager.Session as CSession; } }

        // Multiplayer, SystemLink, then X hosts a session.
        private static readonly object[] Host = { "Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "", "Buttons.X", "" };

        // The focus from SessionType down to StartMatch, and Enter.
        private static readonly object[] StartMatch = { "Down", "", "Down", "", "Down", "", "Down", "", "Down", "", "Enter", "", "", "" };

        /// <summary>
        /// Concatenates fragments in order into one flat step array so Host, StartMatch and
        /// per-test steps can be reused; no parts gives an empty array.
        /// </summary>
        private static object[] Script(params object[][] parts)
        {
            List<object> steps = new List<object>();
            foreach (object[] part in parts) steps.AddRange(part);
            return steps.ToArray();
        }

        /// <summary>
        /// The Action adds the remote player and delivers its CCharacterSetupMessage as if sent by
        /// that machine. templateIndex picks the character: index 5 shows as "Soldier06" in
        /// StartMatchNeedsAnotherPlayerThenPlaysWithTheRemoteCharacter.
        /// </summary>
        private object[] Join(string name, int templateIndex)
        {
            return new object[]
            {
                (Action)(() =>
                {
                    // Runs only when the runner reaches it and needs Session to exist, so Join
                    // fragments always follow Host.
                    mRemote = Session.AddRemotePlayer(name);
                    Session.ReceiveMessage(mRemote, new CCharacterSetupMessage { PlayerId = mRemote.Id, CharacterTemplateIndex = templateIndex });
                }),
                ""
            };
        }

        /// <summary>
        /// Retrieves until MessagesAvailable is false, emptying the queue, so a second call returns
        /// only what was sent after the first.
        /// </summary>
        private List<CMessage> SentToRemote()
        {
            List<CMessage> messages = new List<CMessage>();
            while (mRemote.MessagesAvailable) messages.Add(mRemote.RetrieveMessage());
            return messages;
        }

        /// <summary>
        /// Reads the label in the notification layer directly rather than searching the output,
        /// giving only the text currently shown.
        /// </summary>
        private static string NotificationText()
        {
            Engine.Gui.CWindow text = Engine.Gui.API.LayerManager.GetLayer("OnlineNotificationWindow").Windows.Find(w => w.Name == "Text");
            return ((Engine.Gui.CLabel)text).Text.ToString();
        }

        /// <summary>
        /// Returns null when no entity has the id, which SessionEventsAreHandled relies on after
        /// the remote player leaves.
        /// </summary>
        private static CCharacter Character(int entityId)
        {
            return World.GetEntityAs<CCharacter>(entityId);
        }

        #region Online play

        [Fact]
        public void HostingOpensTheOnlineSetupAsHost()
        {
            string output = mRunner.Play(Host);
            Assert.Contains("[MultiplayerMenu] >XboxLive SystemLink XboxLiveHelp\n", output);
            Assert.Contains("[MultiplayerMenu] closed\n[SessionsScreen] SystemLinkTitle Status=\"No sessions found\" Host Refresh Back BXYButtons", output);
            Assert.Contains("[OnlineMatchSetupMenu] Player1Name=\"Player1\" Player2Name=\"\"", output);
            Assert.Contains(">SessionType=<Public> MatchType=<Deathmatch> TimeLimit=<5 minutes> ScoreLimit=<500 points> CharacterSetup StartMatch FooterAB", output);
            // Hosting with X makes the local machine the session host.
            Assert.True(Session.IsHost);
        }

        [Fact]
        public void AJoiningPlayerGetsTheSetupAndItsChanges()
        {
            List<CMessage> onJoin = null;
            // The join snapshot is taken before Down and Right, so onJoin holds only the messages
            // the join itself triggered.
            string output = mRunner.Play(Script(Host, Join("Remote1", 0), new object[] { (Action)(() => onJoin = SentToRemote()), "Down", "", "Right", "" }));
            Assert.Contains("Player1Name=\"Player1\" Player2Name=\"Remote1\"", output);
            Assert.Contains(onJoin, m => m is CLevelSetupMessage);
            Assert.Contains(onJoin, m => m is CCharacterSetupMessage);
            // Because the earlier snapshot emptied the queue, this CLevelSetupMessage is the one
            // the Right press sent; it moves MatchType from Deathmatch (0) to 1.
            CLevelSetupMessage changed = (CLevelSetupMessage)SentToRemote().Find(m => m is CLevelSetupMessage);
            Assert.Equal(1, changed.MatchType);
        }

        [Fact]
        public void StartMatchNeedsAnotherPlayerThenPlaysWithTheRemoteCharacter()
        {
            // Without a Join only the host is in the session, so StartMatch opens the
            // not-enough-players dialog and Escape closes it.
            string output = mRunner.Play(Script(new object[] { "Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "", "Buttons.X", "" },
                StartMatch, new object[] { "Escape", "" }));
            Assert.Contains("[NotEnoughPlayersDialog] Text=", output);

            List<CMessage> sent = null;
            // After the match starts, Remote2 is added and its CPlayerJoinedMessage delivered
            // mid-match, reassigning mRemote after the start messages were captured.
            output = mRunner.Play(Script(Host, Join("Remote1", 5), StartMatch,
                new object[] { (Action)(() => sent = SentToRemote()), (Action)(() => mRemote = Session.AddRemotePlayer("Remote2")), "",
                    (Action)(() => Session.ReceiveMessage(mRemote, new CPlayerJoinedMessage())), "" }));
            Assert.Contains(sent, m => m.Code == (int)EPredefinedMessage.StartMatch);
            Assert.True(Session.IsPlaying);
            // Entity 2 is Remote1's character, whose template index 5 gives "Soldier06".
            CRemoteCharacter remote = World.GetEntityAs<CRemoteCharacter>(2);
            Assert.Equal("Soldier06", (string)remote.CharacterParamsInternal.Template.Element.Attribute("Name"));
            Assert.Contains("[OnlineNotificationWindow] Text=\"Remote2 has joined the session\"", output);
            // Remote2's entity id is not fixed by the test, so ids 1 to 50 are scanned for its
            // name.
            Assert.Contains(System.Linq.Enumerable.Range(1, 50), id => World.GetEntityAs<CRemoteCharacter>(id)?.NameInternal == "Remote2");
        }

        [Fact]
        public void TheRemotePlayersMessagesMoveHurtAndScore()
        {
            List<CMessage> sent = null;
            // Remote1 runs to (25, 0, 25), then deals 100 damage naming itself as shooter, taking
            // the local health to 0%. The local game then reports its death with Remote1 as
            // killer, and Remote1 reports its own death with player 1 as first argument, giving
            // "You killed Remote1".
            string output = mRunner.Play(Script(Host, Join("Remote1", 0), StartMatch, new object[]
            {
                (Action)(() => Session.ReceiveMessage(mRemote, new CPlayerPositionMessage(308, new TVector3(25f, 0f, 25f), new TVector3(0f, 0f, 1f), (int)EAnimationId.Run))),
                "",
                (Action)(() => Session.ReceiveMessage(mRemote, new CPlayerDamageMessage { DamagePoints = 100, ShooterId = mRemote.Id })),
                "",
                (Action)(() =>
                {
                    sent = SentToRemote();
                    Session.ReceiveMessage(mRemote, new CPlayerDeadMessage(1, mRemote.Id));
                    Session.ReceiveMessage(mRemote, new CTriggerMessage(2));
                }),
                "70"
            }));
            CCharacter remote = Character(2);
            Assert.Equal(25f, remote.Position.X);
            Assert.Contains("Health=\"0%  \"", output);
            Assert.Contains(sent, m => m is CPlayerDeadMessage && ((CPlayerDeadMessage)m).KillerId == mRemote.Id);
            Assert.Contains("Text=\"Remote1 killed you\"", output);
            Assert.Contains("Text=\"You killed Remote1\"", output);
            Assert.Contains("Score=\"   75\"", output);
            // respawned at the spawn point far from Remote1, on the dropped items: the Ammo one was taken by Remote1
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "sound PickItem"));
        }

        [Fact]
        public void AClientFollowsTheHostsClockAndLimits()
        {
            CSession found = null;
            IGameMode gameMode = null;
            bool resultsBeforeMatchOver = true;
            // Host1 is found before the menus open, and Enter joins it as a client instead of
            // hosting. The host then sends zero limits and template 6; the client opens
            // CharacterSetup, StartMatch arrives while it is open, Escape closes it, and
            // StartMatch is sent again.
            string output = mRunner.Play(Script(
                new object[] { (Action)(() => found = SessionManager.AddFoundSession("Host1", false, 1)) },
                new object[] { "Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "", "Enter", "" },
                new object[]
                {
                    (Action)(() =>
                    {
                        // Captured here so its limits can be checked after the host's
                        // CLevelSetupMessage has been applied.
                        gameMode = (IGameMode)Engine.Gui.API.LayerManager.GetLayer("MultiplayerGameMode");
                        found.ReceiveMessage(found.GetPlayerByIndex(0), new CLevelSetupMessage { MatchType = 0, TimeLimit = 0, ScoreLimit = 0 });
                        found.ReceiveMessage(found.GetPlayerByIndex(0), new CCharacterSetupMessage { PlayerId = found.GetPlayerByIndex(0).Id, CharacterTemplateIndex = 6 });
                    }),
                    "Down", "", "Down", "", "Down", "", "Enter",
                    (Action)(() => { found.StartGame(); found.ReceiveMessage(found.GetPlayerByIndex(0), new CMessage((int)EPredefinedMessage.StartMatch, true, true, false)); }),
                    "", "Escape", "",
                    (Action)(() => found.ReceiveMessage(found.GetPlayerByIndex(0), new CMessage((int)EPredefinedMessage.StartMatch, true, true, false))),
                    "", "", "",
                    (Action)(() =>
                    {
                        // 75000 ms is 75 s, shown as Time="01:15".
                        found.ReceiveMessage(found.GetPlayerByIndex(0), new CClockMessage(TTime.FromMilliseconds(75000)));
                        // The local player is the first argument and the host the second,
                        // mirroring the kill that gives the client its 100 points.
                        found.ReceiveMessage(found.GetPlayerByIndex(0), new CPlayerDeadMessage(found.FirstLocalPlayer.Id, found.GetPlayerByIndex(0).Id));
                    }),
                    "", "",
                    (Action)(() =>
                    {
                        // Checked before the host's final message, so the results must not have
                        // opened from the client's own score alone.
                        resultsBeforeMatchOver = Engine.Gui.API.LayerManager.LayerIsOpen("LevelResultsDialog");
                        found.ReceiveMessage(found.GetPlayerByIndex(0), new CMessage(311, true, true, false));
                    }),
                    "", ""
                }));
            Assert.Contains("[SessionsScreen] SystemLinkTitle Status=\"1 sessions found\" >Session1", output);
            Assert.False(Session.IsHost);
            // The host's zero limits replace the client's defaults of 5 minutes and 500 points.
            Assert.Equal(0, gameMode.LevelTimeLimit.IntSeconds);
            Assert.Equal(0, gameMode.LevelScoreLimit);
            // StartMatch waits while the character screen is open
            Assert.Contains("[CharacterSetupScreen] closed", output);
            // IndexOf gives -1 when absent, so a missing loading screen also fails this ordering
            // check.
            Assert.True(output.IndexOf("[LoadingScreen]") > output.IndexOf("[CharacterSetupScreen] closed"));
            Assert.Contains("Time=\"01:15\"", output);
            // the host's Soldier07, and the match ends with the host's MatchOver, never on the client's own score
            Assert.Equal("Soldier07", (string)Character(1).CharacterParamsInternal.Template.Element.Attribute("Name"));
            Assert.Contains("Score=\"  100\"", output);
            Assert.False(resultsBeforeMatchOver);
            Assert.Contains("[LevelResultsDialog]", output);
            // The client's match score is stored in the profile of controller 0.
            Assert.Equal(100, Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(0).OnlineScore);
        }

        [Fact]
        public void JoinMatchEntersAMatchInProgress()
        {
            CSession found = null;
            // The host's game is already started when the client joins, so the setup shows
            // GameInProgress and JoinMatch instead of StartMatch.
            string output = mRunner.Play((Action)(() => { found = SessionManager.AddFoundSession("Host1", false, 1); found.StartGame(); }),
                "Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "", "Enter", "", "Down", "", "Down", "", "Down", "", "Down", "", "Enter", "", "", "");
            Assert.Contains("GameInProgress Player1Name=\"Host1\"", output);
            Assert.Contains(" >JoinMatch FooterAB", output);
            // Skips other queued messages until a CPlayerJoinedMessage or null ends the loop, so
            // NotNull fails when none was sent.
            CMessage joined = found.GetPlayerByIndex(0).RetrieveMessage();
            while (joined != null && !(joined is CPlayerJoinedMessage)) joined = found.GetPlayerByIndex(0).RetrieveMessage();
            Assert.NotNull(joined);
            Assert.Contains("[LoadingScreen] LevelDescription=\"Compound: deathmatch\"", output);
        }

        [Fact]
        public void LeavingTheSetupLeavesTheSession()
        {
            // Escape in the setup menu asks to leave and Enter confirms, closing the setup, game
            // mode and dialog and clearing the session.
            string output = mRunner.Play(Script(Host, new object[] { "Escape", "", "Enter", "" }));
            Assert.Contains("[QuitSessionDialog] Text=\"Leave the session?\" >OK", output);
            Assert.Contains("[OnlineMatchSetupMenu] closed\n[MultiplayerGameMode] closed\n[QuitSessionDialog] closed\n[MultiplayerMenu] >XboxLive SystemLink XboxLiveHelp\n", output);
            Assert.Null(SessionManager.Session);
        }

        [Fact]
        public void SessionEventsAreHandled()
        {
            // Removing Remote1 mid-match shows the notice and removes its entity 2.
            string output = mRunner.Play(Script(Host, Join("Remote1", 0), StartMatch, new object[]
            {
                (Action)(() => Session.RemoveRemotePlayer(mRemote)), ""
            }));
            Assert.Contains("Text=\"Remote1 has left the session\"", output);
            Assert.Null(Character(2));

            CSession found = null;
            // Joins Host1 as a client, then the host starts the game and sends StartMatch; reused
            // by the following three Plays.
            object[] joinFound =
            {
                (Action)(() => found = SessionManager.AddFoundSession("Host1", false, 1)),
                "Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "", "Enter", "",
                (Action)(() => { found.StartGame(); found.ReceiveMessage(found.GetPlayerByIndex(0), new CMessage((int)EPredefinedMessage.StartMatch, true, true, false)); }),
                "", "", ""
            };
            // Host migration during a match closes the player display and returns the new host to
            // the setup menu with StartMatch available.
            output = mRunner.Play(Script(joinFound, new object[] { (Action)(() => found.MigrateHost()), "", "" }));
            Assert.Equal("You are the new host", NotificationText());
            Assert.Contains("[PlayerDisplay] closed", output);
            // LastIndexOf limits the check to the most recent setup menu render.
            Assert.Contains("StartMatch FooterAB", output.Substring(output.LastIndexOf("[OnlineMatchSetupMenu]")));
            // in the setup menu beside a match in progress: the new host leaves the match going
            output = mRunner.Play((Action)(() => { found = SessionManager.AddFoundSession("Host1", false, 1); found.StartGame(); }),
                "Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "", "Enter", "", (Action)(() => found.MigrateHost()), "");
            Assert.True(found.IsPlaying);
            Assert.Contains("StartMatch FooterAB", output.Substring(output.LastIndexOf("[OnlineMatchSetupMenu]")));

            // The host ending the game also closes the client's player display.
            output = mRunner.Play(Script(joinFound, new object[] { (Action)(() => found.EndGame()), "" }));
            Assert.Contains("[PlayerDisplay] closed", output);

            // Ending the session opens the disconnected dialog and closes the multiplayer game
            // mode; Enter confirms it.
            output = mRunner.Play(Script(joinFound, new object[] { (Action)(() => found.EndSession()), "10", "Enter", "" }));
            Assert.Contains("[SessionDisconnectedDialog] Text=\"The session has ended.\"", output);
            Assert.Contains("[MultiplayerGameMode] closed", output);
            // the dialog stays on top of the multiplayer menu until OK
            Assert.EndsWith("[SessionDisconnectedDialog] closed\n[MultiplayerMenu] >XboxLive SystemLink XboxLiveHelp\n", output);
        }

        [Fact]
        public void JoiningAnotherVersionOpensTheVersionDialog()
        {
            // a session found after the screen opened shows on Refresh
            string output = mRunner.Play("Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "",
                (Action)(() => SessionManager.AddFoundSession("Old", false, 0)), "Buttons.Y", "", "Enter", "", "Enter", "", "Escape", "");
            Assert.Contains("[SessionsScreen] SystemLinkTitle Status=\"1 sessions found\" >Session1 Session1Info=\"Old ", output);
            Assert.Contains("[OlderVersionDialog]", output);
            Assert.Contains("[SessionsScreen] closed\n[MultiplayerMenu] >XboxLive", output);
            // the sixth of six sessions: the list scrolls down to it
            output = mRunner.Play((Action)(() =>
                {
                    // Five Down presses move from the first to the sixth session, which shows in
                    // the fourth row with an up arrow because earlier rows scrolled off.
                    for (int i = 1; i <= 5; i++) SessionManager.AddFoundSession("Host" + i, false, 1);
                    SessionManager.AddFoundSession("New", false, 2);
                }),
                "Down", "", "Down", "", "Enter", "", "Down", "", "Enter", "", "Down", "", "Down", "", "Down", "", "Down", "", "Down", "", "Enter", "");
            Assert.Contains(">Session4 Session4Info=\"New ", output);
            Assert.Contains("UpArrow", output);
            Assert.Contains("[NewerVersionDialog]", output);
            // Selecting the newer-version session leaves no current session.
            Assert.Null(SessionManager.Session);
        }

        [Fact]
        public void AnAcceptedInvitationJoinsTheInvitedSession()
        {
            // The invitation is accepted while the main menu is open, closing it and joining
            // Friend's session as the second player.
            string output = mRunner.Play("Down", "",
                (Action)(() => SessionManager.AcceptInvitation(SessionManager.AddFoundSession("Friend", true, 1))), "", "Buttons.X", "");
            Assert.Contains("[MainMenu] closed\n", output);
            Assert.Contains("[SessionsScreen] closed\n[MultiplayerGameMode]\n", output);
            Assert.Contains("Player1Name=\"Friend\" Player2Name=\"Player1\"", output);
            Assert.Contains("invite dialog shown for One", output);
        }

        [Fact]
        public void AnOnlineMatchKeepsAndPublishesTheScore()
        {
            // Down three times reaches ScoreLimit, Left lowers it, and three Up presses return
            // focus to SessionType so StartMatch's five Downs still reach StartMatch.
            object[] setup = { "Down", "", "Down", "", "Down", "", "Left", "", "Up", "", "Up", "", "Up", "" };
            // Remote1's single reported death gives the local player 100 points, enough under the
            // lowered limit for the results to show GameOver.
            string output = mRunner.Play(Script(Host, Join("Remote1", 0), setup, StartMatch, new object[]
            {
                (Action)(() => Session.ReceiveMessage(mRemote, new CPlayerDeadMessage(1, mRemote.Id))),
                "", "", "Enter", "", "Escape", "", "Enter", "", "Escape", "", "Down", "", "Down", "", "Down", "", "Down", "", "Enter", "", "Buttons.Y", ""
            }));
            Assert.Contains("[LevelResultsDialog] Description=\"Compound: deathmatch\" GameOver Name1=\"Player1\" Score1=\"100\" Name2=\"Remote1\" Score2=\"0\"", output);
            Assert.Contains("Description=\"Global scores\" Row1=\"  1  Player1                 100\"", output);
            // the profile and the local score board keep the score for the next start
            output = mRunner.Play("Down", "", "Down", "", "Down", "", "Down", "", "Enter", "");
            Assert.Equal(100, Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(0).OnlineScore);
            Assert.Contains("Description=\"Local scores\" Row1=\"  1  Player1                 100\"", output);
        }

        #endregion

        #region Rules

        [Fact]
        public void TeamPlayResultsNameTheWinningTeam()
        {
            // the score limit stands when the match type changes after it
            object[] setup = { "Down", "", "Down", "", "Down", "", "Left", "", "Up", "", "Up", "", "Right", "", "Up", "" };
            // Remote1 takes template 4; killing the local player with 100 damage makes Bravo the
            // winning team.
            string output = mRunner.Play(Script(Host, Join("Remote1", 4), setup, StartMatch, new object[]
            {
                (Action)(() => Session.ReceiveMessage(mRemote, new CPlayerDamageMessage { DamagePoints = 100, ShooterId = mRemote.Id })),
                "", "", ""
            }));
            Assert.Contains("[TeamResultsDialog] Description=\"Compound: team deathmatch\" BravoTeamWins", output);
        }

        [Fact]
        public void TeamMatesTakeNoDamage()
        {
            // Down and Right set team deathmatch, and Up returns focus to SessionType for
            // StartMatch.
            object[] teamPlay = { "Down", "", "Right", "", "Up", "" };
            foreach (int template in new[] { 1, 4 })
            {
                List<CMessage> sent = null;
                // Remote1 stands at (0, 0, 5) facing -z; the first SentToRemote discards earlier
                // messages so sent holds only what Space, firing, produced.
                mRunner.Play(Script(Host, Join("Remote1", template), teamPlay, StartMatch, new object[]
                {
                    (Action)(() => Session.ReceiveMessage(mRemote, new CPlayerPositionMessage(308, new TVector3(0f, 0f, 5f), new TVector3(0f, 0f, -1f), 0))),
                    "", (Action)(() => SentToRemote()), "Space", "", (Action)(() => sent = SentToRemote()), ""
                }));
                // Only template 4 is hit: with template 1 Remote1 is a team mate and gets no
                // CPlayerDamageMessage.
                Assert.Equal(template == 4, sent.Exists(m => m is CPlayerDamageMessage));
            }
        }

        #endregion
    }
}
