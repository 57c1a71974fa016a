/*
 * Saves a profile with non-default settings into the runner's folder, loads it into a new
 * CProfileData and checks that every changed setting comes back.
 */
using System.IO;
using Engine.Games;
using Xunit;

namespace TaskForce.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void SavedProfileLoadsBackEqual()
        {
            CGameRunner runner = new CGameRunner();
            string oldFolder = Directory.GetCurrentDirectory();
            try
            {
                // Save and Load run with the runner's folder as current directory; the finally
                // restores the old one even when an assertion fails.
                Directory.SetCurrentDirectory(runner.Folder);
                CProfileData saved = new CProfileData("Player1");
                saved.CharacterIndex = 3;
                saved.AutoReloading = (int)ESpinner.Off;
                saved.UnlockedLevels = 2;
                saved.UpdateOnlineScore(250);
                saved.AimingAssistance = (int)ESpinner.Off;
                saved.Save();

                CProfileData loaded = new CProfileData("Player1");
                loaded.Load();
                Assert.Equal(3, loaded.CharacterIndex);
                Assert.Equal((int)ESpinner.Off, loaded.AutoReloading);
                Assert.Equal(2, loaded.UnlockedLevels);
                Assert.Equal(250, loaded.OnlineScore);
                // Saved with AimingAssistance Off, the loaded profile reports assistance disabled.
                Assert.False(loaded.AimingAssistanceEnabled);
            }
            finally
            {
                Directory.SetCurrentDirectory(oldFolder);
            }
        }
    }
}
