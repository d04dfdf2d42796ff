/*
 * Defines the UI language choice and a settings contract: device size, per-character high score
 * and unlock values for Kaede, Sanae and Yuu, language, and two save calls.
 */
namespace Miko2.Interfaces
{
    public enum UILanguage
    {
        Japanese = 0,
        English
    }

    public interface ISettings
    {
        int DeviceWidth { get; set; }

        int DeviceHeight { get; set; }

        int HiScoreKaede { get; set; }

        int UnlockedKaede { get; set; }

        int HiScoreSanae { get; set; }

        int UnlockedSanae { get; set; }

        int HiScoreYuu { get; set; }

        int UnlockedYuu { get; set; }

        UILanguage Language { get; set; }

        void SaveScores();

        void SaveSettings();
    }
}
