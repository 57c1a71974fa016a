/*
 * Drives the menus from a fresh start and checks the layer lines printed after each key. In those
 * lines the layer name is in brackets, visible windows follow in order, and ">" marks the focused
 * one. Runners start in the trial, and the purchase tests call CPlatform.PurchaseFullVersion
 * either before a run or from a frame callback. Two tests reuse a runner so a second start finds
 * the save from the first. One test reads a layer through LayerManager after the run has ended.
 */
using System.IO;
using Engine;
using Engine.Games.Action;
using Xunit;

namespace TaskForce.Tests
{
    // The menus, driven from Program.Main with key lines.
    public class MenuTests
    {
        /// <summary>
        /// Unlock, HelpPanel and FullVersion are shown only in the trial, as the purchase test
        /// below checks.
        /// </summary>
        private const string MainMenuTrial = "[MainMenu] >SinglePlayer Campaign Multiplayer Options Scores Unlock HelpPanel FullVersion";

        /// <summary>
        /// For example, Keys("Down", "Enter") is "Down\n\nEnter\n\n", four frames. Unlike
        /// LevelTests.Lines, an empty list still gives two empty frames.
        /// </summary>
        private static string Keys(params string[] keys)
        {
            // Each key on a frame of its own, with a frame of nothing after it.
            return string.Join("\n\n", keys) + "\n\n";
        }

        #region Menus

        [Fact]
        public void StartShowsTheMainMenuOfTheTrial()
        {
            // With no input the game prints the main menu once, then stops when input runs out.
            string output = new CGameRunner().Run("");
            Assert.Equal(MainMenuTrial, output.Trim());
        }

        [Fact]
        public void UnlockWithoutPurchaseRightsOpensPurchaseNotAllowedDialog()
        {
            // Five Downs go from SinglePlayer to Unlock. The first Enter opens the dialog and the
            // second presses its OK.
            string output = new CGameRunner().Run(Keys("Down", "Down", "Down", "Down", "Down", "Enter", "Enter"));
            Assert.Contains("[PurchaseNotAllowedDialog] Text=\"This profile may not purchase the full game.\" >OK", output);
            Assert.Contains("[PurchaseNotAllowedDialog] closed", output);
            Assert.DoesNotContain("marketplace shown", output);
        }

        [Fact]
        public void SinglePlayerSetupSetsTheTimeLimitAndEscapeReturnsToMainMenu()
        {
            // Down moves to TimeLimit and Right raises it from 5 to 10 minutes.
            string output = new CGameRunner().Run(Keys("Enter", "Down", "Right", "Escape"));
            // the hidden JoinMatch, SessionType and MatchType take no focus
            Assert.Contains("[SinglePlayerMenu] >Difficulty=<Medium> TimeLimit=<5 minutes> ScoreLimit=<500 points> CharacterSetup StartMatch", output);
            Assert.Contains("[SinglePlayerMenu] Difficulty=<Medium> >TimeLimit=<10 minutes> ScoreLimit=<500 points> CharacterSetup StartMatch", output);
            Assert.Contains("[SinglePlayerMenu] closed\n[SinglePlayerGameMode] closed\n" + MainMenuTrial, output);
            // The game mode layer still answers after it closed. 600 seconds is the 10 minutes
            // chosen.
            IGameMode gameMode = (IGameMode)Engine.Gui.API.LayerManager.GetLayer("SinglePlayerGameMode");
            Assert.Equal(600, gameMode.LevelTimeLimit.IntSeconds);
            Assert.Equal(500, gameMode.LevelScoreLimit);
        }

        [Fact]
        public void CharacterSetupOffersOnlyTheFirstSoldierInTheTrial()
        {
            CGameRunner runner = new CGameRunner();
            // Three Downs reach CharacterSetup. Down and Enter try the disabled second soldier,
            // then Up and Enter choose the first one, which closes the screen and writes the
            // profile save.
            string output = runner.Run(Keys("Enter", "Down", "Down", "Down", "Enter", "Down", "Enter", "Up", "Enter"));
            Assert.Contains("[CharacterSetupScreen] >Soldier01Name (Soldier02Name) (Soldier03Name) (Soldier04Name) (Soldier05Name) (Soldier06Name) (Soldier07Name) (Soldier08Name) Soldier01(Soldier01) Team1\n", output);
            // the disabled soldier takes the focus but can't be chosen
            Assert.Contains("[CharacterSetupScreen] Soldier01Name >(Soldier02Name) (Soldier03Name) (Soldier04Name) (Soldier05Name) (Soldier06Name) (Soldier07Name) (Soldier08Name) Soldier02(Soldier02) Team1 FullGame\n"
                + "[CharacterSetupScreen] >Soldier01Name", output);
            Assert.Contains("[CharacterSetupScreen] closed", output);
            Assert.True(File.Exists(Path.Combine(runner.Folder, "Saves", "Player1.sav")));
        }

        [Fact]
        public void OptionsShowTheProfileAndKeepChangesForTheNextStart()
        {
            CGameRunner runner = new CGameRunner();
            // Three Downs reach Options, and Left turns AutoReload off. The second run on the same
            // runner loads that save from the runner's folder.
            string output = runner.Run(Keys("Down", "Down", "Down", "Enter", "Left", "Escape"));
            Assert.Contains("[OptionsScreen] >AutoReload=<On> AimingAssistance=<On> Rumble=<On> MusicVolume=<7> SoundVolume=<7>", output);
            Assert.Contains("[OptionsScreen] >AutoReload=<Off>", output);
            Assert.Contains("[OptionsScreen] closed", output);

            output = runner.Run(Keys("Down", "Down", "Down", "Enter"));
            Assert.Contains("[OptionsScreen] >AutoReload=<Off> AimingAssistance=<On>", output);
        }

        [Fact]
        public void MultiplayerIsLockedInTheTrial()
        {
            // Enter on the locked XboxLive opens nothing. The help window after the list follows
            // the focus.
            string output = new CGameRunner().Run(Keys("Down", "Down", "Enter", "Enter", "Down", "Escape"));
            Assert.Contains("[MultiplayerMenu] >(XboxLive) (SystemLink) XboxLiveHelp FullVersion", output);
            Assert.Contains("[MultiplayerMenu] (XboxLive) >(SystemLink) SystemLinkHelp FullVersion", output);
            Assert.DoesNotContain("[SessionsScreen]", output);
            Assert.Contains("[MultiplayerMenu] closed", output);
        }

        [Fact]
        public void ScoreBoardTogglesLocalAndGlobal()
        {
            // Down on the empty board has nothing to focus
            string output = new CGameRunner().Run(Keys("Down", "Down", "Down", "Down", "Enter", "Down", "Buttons.Y", "Enter"));
            Assert.Contains("[ScoreBoardScreen] LocalTitle Description=\"Local scores\"", output);
            Assert.Contains("ToggleGlobal\n[ScoreBoardScreen] GlobalTitle Description=\"Global scores\"", output);
            Assert.Contains("ToggleLocal\n[ScoreBoardScreen] closed", output);
        }

        [Fact]
        public void MissingDataShowsTheExceptionScreen()
        {
            // GameParams.xml is taken from the build output for this run. The finally block
            // restores it, because all later tests start the game from the same file.
            string data = Path.Combine(System.AppContext.BaseDirectory, "Content", "GameParams.xml");
            File.Move(data, data + ".away");
            try
            {
                string output = new CGameRunner().Run("");
                Assert.StartsWith("[Exception] FileNotFoundException", output);
            }
            finally
            {
                File.Move(data + ".away", data);
            }
        }

        #endregion

        #region Behind the trial

        [Fact]
        public void PurchaseConfirmsAndHidesTheTrialButtons()
        {
            // At the start of frame 1 the purchase tells the open main menu, which opens the
            // confirmation dialog. The Enter on frame 2 closes it, and the menu then lacks the
            // trial buttons.
            string output = new CGameRunner().Run("\nEnter\n", frame => { if (frame == 1) CPlatform.PurchaseFullVersion(); });
            Assert.Contains("[PurchaseConfirmationDialog] Text=\"Thank you for purchasing Assault Ops!\" >OK", output);
            Assert.Contains("[PurchaseConfirmationDialog] closed\n[MainMenu] >SinglePlayer Campaign Multiplayer Options Scores\n", output);
        }

        [Fact]
        public void XboxLiveWithoutOnlineRightsOpensOnlinePlayNotAllowedDialog()
        {
            CGameRunner runner = new CGameRunner();
            // This must come after the runner is built, because the constructor resets the game to
            // the trial. The static flag keeps the purchase into the run.
            CPlatform.PurchaseFullVersion();
            string output = runner.Run(Keys("Down", "Down", "Enter", "Enter"));
            Assert.Contains("[OnlinePlayNotAllowedDialog] Text=\"This profile may not play online.\" >OK", output);
            Assert.DoesNotContain("[SessionsScreen]", output);
        }

        #endregion
    }
}
