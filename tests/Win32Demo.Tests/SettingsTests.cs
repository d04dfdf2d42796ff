/*
 * Checks that Settings stores its values under the program's registry key. A new Settings must
 * read back what an earlier one saved, and a damaged Scores value must read as zeros. Scores and
 * the other settings are saved by separate calls, and the round trip needs both.
 */
using Microsoft.Win32;
using Miko2.Interfaces;
using Miko2.Win32Demo.Game;
using Xunit;

namespace Win32Demo.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAndScoresSurviveARestart()
        {
            TestRegistry.Clear();
            var first = new Settings();
            Assert.Equal(Settings.UpdatesType.NotSet, first.Updates);
            first.HiScoreKaede = 1234;
            first.UnlockedKaede = 2;
            first.UnlockedYuu = 6;
            first.Language = UILanguage.English;
            first.WindowMode = Settings.WindowModeType.Wide;
            first.Updates = Settings.UpdatesType.Yes;
            first.SaveScores();
            first.SaveSettings();

            var second = new Settings();
            Assert.Equal(1234, second.HiScoreKaede);
            Assert.Equal(2, second.UnlockedKaede);
            Assert.Equal(6, second.UnlockedYuu);
            Assert.Equal(UILanguage.English, second.Language);
            Assert.Equal(Settings.WindowModeType.Wide, second.WindowMode);
            Assert.Equal(Settings.UpdatesType.Yes, second.Updates);
        }

        [Theory]
        [InlineData("AAAAAAAAAAAAAAAAAAAAAA==")]
        [InlineData("not base64!")]
        public void DamagedScoresReadAsZeros(string scores)
        {
            TestRegistry.Clear();
            var settings = new Settings();
            settings.HiScoreSanae = 99;
            settings.SaveScores();
            // Overwrites the saved Scores value with damaged text; every score field then reads as
            // 0, including fields never set, and the read does not throw.
            Registry.CurrentUser.OpenSubKey("Software\\taltalin\\miko2demo", true).SetValue("Scores", scores);

            var read = new Settings();
            Assert.Equal(0, read.HiScoreSanae);
            Assert.Equal(0, read.UnlockedKaede);
        }
    }
}
