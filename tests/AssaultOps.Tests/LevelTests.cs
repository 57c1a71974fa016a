/*
 * Plays single-player matches and the campaign from the real entry point, then checks the printed
 * HUD lines, sound lines and the player's position. Input follows CGameRunner's one-line-per-frame
 * format, and StartMatch and Lines build its menu part. Frame numbers seen by callbacks count
 * those lines from 1. StartMatch() alone takes 14 frames (2 for Enter, 10 for the four Downs with
 * Enter, 2 of loading), so the first line after it is frame 15.
 */
using System.Text.RegularExpressions;
using Engine;
using Engine.Games.Action;
using Engine.Logic.API;
using Xunit;

namespace TaskForce.Tests
{
    // Single-player matches and the campaign, driven from Program.Main with key lines.
    public class LevelTests
    {
        // SinglePlayer, then the setup menu's keys, then StartMatch and two frames of loading.
        private static string StartMatch(params string[] setup)
        {
            // The setup keys must leave the focus back on Difficulty, or the four Downs miss
            // StartMatch. That is why setups such as "Down", "Down", "Left", "Up", "Up" climb back
            // up after changing a value.
            return Lines("Enter") + Lines(setup) + Lines("Down", "Down", "Down", "Down", "Enter") + "\n\n";
        }

        private static string Lines(params string[] keys)
        {
            // Each key is followed by an empty frame, so Lines("Enter") is "Enter\n\n", two
            // frames. No keys give an empty string rather than a blank line, so StartMatch() with
            // no setup adds no frames.
            return keys.Length == 0 ? "" : string.Join("\n\n", keys) + "\n\n";
        }

        private static CCharacter Player
        {
            // The player is taken to be world entity 1. Read from a frame callback it gives the
            // position at that frame's start.
            get { return World.GetEntityAs<CCharacter>(1); }
        }

        #region Playing a level

        [Fact]
        public void StartMatchLoadsTheLevelAndShowsTheHud()
        {
            string output = new CGameRunner().Run(StartMatch() + "12\n");
            Assert.Contains("[SinglePlayerMenu] closed\n[LoadingScreen] LevelDescription=\"Harbor: clear the docks\"\n[BlackScreen]\nsound VoiceHarborStart\n", output);
            Assert.Contains("[PlayerDisplay] Weapon(rifle_icon) Ammo=\"30/090\" Health=\"100%\" Score=\"    0\" Time=\"00:00\"", output);
            Assert.Contains("Time=\"00:01\"", output);
        }

        [Fact]
        public void KillingTheBotScoresAndItsItemsArePickedUp()
        {
            // The HUD printed right after the Fall sound already shows the third round spent and
            // 100 points. The 30 frames of Up then reach the dropped items, and the two pickups
            // raise the reserve from 90 to 120.
            string output = new CGameRunner().Run(StartMatch() + "Space\nSpace\nSpace\n\n30 Up\n");
            Assert.Contains("Ammo=\"29/090\"", output);
            Assert.Contains("sound Fall\n[PlayerDisplay] Weapon(rifle_icon) Ammo=\"27/090\" Health=\"100%\" Score=\"  100\"", output);
            Assert.Contains("sound PickItem\nsound PickItem\n[PlayerDisplay] Weapon(rifle_icon) Ammo=\"27/120\"", output);
        }

        [Fact]
        public void ReachingTheScoreLimitCompletesTheLevel()
        {
            // Down, Down and Left lower the score limit from 500 to 100 points, so the single kill
            // completes the level. The final Enter presses the focused OK of the results dialog.
            string output = new CGameRunner().Run(StartMatch("Down", "Down", "Left", "Up", "Up") + "Space\nSpace\nSpace\n\n\nEnter\n\n");
            Assert.Contains("sound VoiceHarborEnd\n", output);
            Assert.Contains("[LevelResultsDialog] Description=\"Harbor: clear the docks\" LevelCompleted Name=\"Player1\" Score=\"Score: 100\" Time=\" Time: 0m 00s\" >OK", output);
            Assert.Contains("[LevelResultsDialog] closed\n[PlayerDisplay] closed\n[BlackScreen] closed\n[SinglePlayerMenu] >Difficulty=<Medium> TimeLimit=<5 minutes> ScoreLimit=<100 points>", output);
        }

        [Fact]
        public void OnHardTheBotKillsThePlayerWhoRespawnsUntilTheTimeLimit()
        {
            CGameRunner runner = new CGameRunner();
            TVector3 respawn = new TVector3();
            // Right sets Hard and Left shortens the time limit, which ends the level at one minute
            // in the second run below. The callback keeps the position at frame 220, after the
            // respawn.
            string output = runner.Run(StartMatch("Right", "Down", "Left", "Up") + "PageDown\n240\n", frame => { if (frame == 220) respawn = Player.Position; });
            Match death = Regex.Match(output, "Health=\"0%  \" Score=\"    0\" Time=\"00:(\\d\\d)\"");
            // the revived player has the rifle again, and can be hit again
            Match revival = Regex.Match(output.Substring(death.Index), "Weapon\\(rifle_icon\\) Ammo=\"30/090\" Health=\"100%\" Score=\"    0\" Time=\"00:(\\d\\d)\"");
            Assert.True(death.Success && revival.Success);
            // revival.Index is relative to the substring that starts at death.Index, so the sum is
            // the revival's place in the whole output. The 95% has to come after it.
            Assert.Contains("Health=\"95% \"", output.Substring(death.Index + revival.Index));
            // The two captured values are HUD seconds. The range allows the clock to tick once
            // during the respawn wait.
            Assert.InRange(int.Parse(revival.Groups[1].Value) - int.Parse(death.Groups[1].Value), 5, 6);
            // the spawn point far from the bot
            Assert.Equal(-20f, respawn.X);
            Assert.Equal(-20f, respawn.Z);

            // The same runner and folder start a fresh game. 610 idle frames run past the
            // one-minute limit, which gives GameOver with no score.
            output = runner.Run(StartMatch("Right", "Down", "Left", "Up") + "610\n");
            Assert.Contains("Time=\"01:00\"\n[BlackScreen]\n[LevelResultsDialog] Description=\"Harbor: clear the docks\" GameOver Name=\"Player1\" Score=\"Score: 0\" Time=\" Time: 1m 00s\" >OK", output);
        }

        [Fact]
        public void PauseStopsTheLevelAndResumeAppliesTheOptions()
        {
            // the stick let go during the pause: no walking after it (frames 48 to 57)
            TVector3[] resumed = new TVector3[2];
            // Tracing from frame 15: the stick is held on 15 and 16, and Escape on 16 pauses.
            // Enter (38) opens Options, Down (40) and Left (42) turn AimingAssistance off, and the
            // Escapes on 44 and 46 close Options and resume. Frames 48 to 57 have no stick. Then
            // stick (58), Escape (61), Down to Quit (63) and Enter (65). resumed[frame / 57]
            // stores frame 48 at index 0 and frame 57 at index 1.
            string output = new CGameRunner().Run(StartMatch()
                + "LeftThumbstick=0,0.5\nLeftThumbstick=0,0.5 Escape\n\n20\nEnter\n\nDown\n\nLeft\n\nEscape\n\nEscape\n\n10\nLeftThumbstick=0,0.5\n\n\nEscape\n\nDown\n\nEnter\n\n",
                frame => { if (frame == 48 || frame == 57) resumed[frame / 57] = Player.Position; });
            Assert.Equal(resumed[0].Z, resumed[1].Z);
            Assert.Contains("Time=\"00:00\" RedCrosshair(crosshair_red)\n[PauseMenu] >Options Quit\n[PauseMenu] Options Quit\n[OptionsScreen]", output);
            Assert.Contains("[OptionsScreen] AutoReload=<On> >AimingAssistance=<Off>", output);
            Assert.Contains("[PauseMenu] closed\n", output);
            Assert.Matches("Time=\"00:0\\d\"\n\\[PauseMenu\\] >Options Quit\n\\[PauseMenu\\] Options >Quit\n\\[PlayerDisplay\\] closed", output);
            // Adding 20 moves past the word RedCrosshair itself, so any window named with
            // Crosshair after the last red one fails the test. This shows the aiming option took
            // effect on resuming.
            Assert.DoesNotContain("Crosshair", output.Substring(output.LastIndexOf("RedCrosshair") + 20));
            Assert.EndsWith("[SinglePlayerMenu] >Difficulty=<Medium> TimeLimit=<5 minutes> ScoreLimit=<500 points> CharacterSetup StartMatch\n", output);
        }

        [Fact]
        public void WeaponsSwitchAndReloadAndTheOtherCameraStopsWalking()
        {
            TVector3 before = new TVector3();
            // Tracing from frame 15: two shots, then R on 20 reloads the rifle, taking the two
            // spent rounds from the reserve (28/090 to 30/088). PageDown (34) takes out the
            // pistol, PageUp (36) brings back the rifle, and Tab (38) switches the camera. Frame
            // 40 is the first of the three stick frames, so its start position is the one before
            // any walking.
            string output = new CGameRunner().Run(StartMatch() + "Space\nSpace\n\n\n\nR\n\n12\nPageDown\n\nPageUp\n\nTab\n\n3 LeftThumbstick=0,0.5\n",
                frame => { if (frame == 40) before = Player.Position; });
            TVector3 after = Player.Position;
            int reloaded = output.IndexOf("Weapon(rifle_icon) Ammo=\"30/088\"");
            int pistol = output.IndexOf("Weapon(pistol_icon) Ammo=\"12/048\"");
            // The first shots, the reload and the pistol must appear in this order in the output.
            Assert.True(output.IndexOf("Ammo=\"28/090\"") < reloaded && reloaded < pistol);
            Assert.Contains("Weapon(rifle_icon) Ammo=\"30/088\"", output.Substring(pistol));
            Assert.Equal(before.X, after.X);
            Assert.Equal(before.Z, after.Z);
        }

        [Fact]
        public void CampaignPlaysItsLevelsThenTheEpilogue()
        {
            // Down and Enter open Campaign from the main menu. Three shots win each level, and
            // Enter dismisses each results dialog. The last Enter closes the epilogue and returns
            // to the main menu, with the focus still on Campaign.
            string output = new CGameRunner().Run(Lines("Down", "Enter") + "Space\nSpace\nSpace\n\nEnter\n\n\n\n\nSpace\nSpace\nSpace\n\n\nEnter\n\n\nEnter\n\n");
            Assert.Contains("[DemoGameMode]\n[LoadingScreen] LevelDescription=\"Harbor: clear the docks\"", output);
            Assert.Contains("[LevelResultsDialog] Description=\"Harbor: clear the docks\" LevelCompleted", output);
            Assert.Contains("[LoadingScreen] LevelDescription=\"Desert: take the outpost\"\nsound VoiceDesertStart", output);
            Assert.Contains("sound VoiceDesertEnd\n", output);
            Assert.Contains("[DemoGameMode] closed\n[BlackScreen] closed\n[EpilogueScreen] Text=", output);
            Assert.EndsWith("[EpilogueScreen] closed\n[MainMenu] SinglePlayer >Campaign Multiplayer Options Scores Unlock HelpPanel FullVersion\n", output);
        }

        #endregion

        #region Rules

        [Fact]
        public void TheDifficultySetsTheBotsToughnessAndFiringDelay()
        {
            // Easy: two hits kill the bot, and its first shot comes after two seconds,
            string output = new CGameRunner().Run(StartMatch("Left", "Up") + "Space\nSpace\n");
            Assert.Contains("sound Fall", output);
            output = new CGameRunner().Run(StartMatch("Left", "Up") + "40\n");
            // In .NET regex "." doesn't match a newline, so the 95% HUD must be the very next line
            // after the 100% one, both at second 2.
            Assert.Matches("Health=\"100%\" Score=\"    0\" Time=\"00:02\"\n.*Health=\"95% \" Score=\"    0\" Time=\"00:02\"", output);
            // and the next one two seconds after it
            Assert.Contains("Health=\"95% \" Score=\"    0\" Time=\"00:03\"", output);
            // Hard: three hits do not
            output = new CGameRunner().Run(StartMatch("Right", "Up") + "Space\nSpace\nSpace\n");
            Assert.DoesNotContain("sound Fall", output);
        }

        [Fact]
        public void LevelItemsAreDisabledAtTheStart()
        {
            // the level's Health item lies at 5,0,-5: walking over it picks up nothing
            string output = new CGameRunner().Run(StartMatch() + "17 Left\n");
            TVector3 position = Player.Position;
            Assert.InRange(position.X, 4f, 6f);
            Assert.DoesNotContain("sound PickItem", output);
        }

        #endregion
    }
}
