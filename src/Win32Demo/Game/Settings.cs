/*
 * Stores the demo's preferences and the per-character hi scores and unlock values under a key in
 * the current user's registry hive. The constructor sets defaults and then loads scores and
 * settings, which overwrite the defaults with whatever the registry holds. Scores are written as
 * six Int32 values through an AES CryptoStream and stored Base64-encoded in a "Scores" string
 * value. Window mode, update choice and language are stored as separate DWORD values. The save and
 * load methods must keep the same value order, since the stream carries no field names.
 */
using System;
using System.Linq;
using System.Text;
using Miko2.Interfaces;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Globalization;

namespace Miko2.Win32Demo.Game
{
    public class Settings : ISettings
    {
        public enum UpdatesType
        {
            NotSet = 0,
            No = 1,
            Yes = 2
        }

        public enum WindowModeType
        {
            FullScreen = 0,
            Wide = 1,
            Square = 2
        }

        private static readonly string RegistryPath = "Software\\taltalin\\miko2demo";
        private static readonly int DefaultDeviceWidth = 1280;
        private static readonly int DefaultDeviceHeight = 720;

        // placeholder key and IV, replace with the real values
        private static readonly byte[] scoresKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] scoresIV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Shared by every Settings instance; SaveScores sets its padding before encrypting.
        /// </summary>
        public static readonly SymmetricAlgorithm Algorithm = Aes.Create();

        public int DeviceWidth { get; set; }
        public int DeviceHeight { get; set; }
        public bool Windowed { get; set; }
        public bool VSync { get; set; }
        public WindowModeType WindowMode { get; set; }
        public UpdatesType Updates {get;set; }
        public int HiScoreKaede { get; set; }
        public int UnlockedKaede { get; set; }
        public int HiScoreSanae { get; set; }
        public int UnlockedSanae { get; set; }
        public int HiScoreYuu { get; set; }
        public int UnlockedYuu { get; set; }
        public UILanguage Language { get; set; }
        public Settings()
        {
            DeviceWidth = DefaultDeviceWidth;
            DeviceHeight = DefaultDeviceHeight;
            Windowed = true;
            VSync = false;
            WindowMode = WindowModeType.FullScreen;
            Updates = UpdatesType.NotSet;
            HiScoreKaede = 0;
            HiScoreSanae = 0;
            HiScoreYuu = 0;
            UnlockedKaede = 0;
            UnlockedSanae = 0;
            UnlockedYuu = 0;
            LoadScores();
            LoadSettings();
        }

        public void SaveScores()
        {
            Algorithm.Padding = PaddingMode.PKCS7;

            string encodedScores = "";

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The writer and the crypto stream are disposed before memoryStream is read, which
                // flushes the final padded block. Reading it inside the inner using would miss
                // that block. Six Int32 values make 24 bytes, which pad to 32 bytes of ciphertext
                // and then 44 Base64 characters.
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, Algorithm.CreateEncryptor(scoresKey, scoresIV), CryptoStreamMode.Write))
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(cryptoStream, Encoding.UTF8))
                    {
                        binaryWriter.Write(HiScoreKaede);
                        binaryWriter.Write(HiScoreSanae);
                        binaryWriter.Write(HiScoreYuu);
                        binaryWriter.Write(UnlockedKaede);
                        binaryWriter.Write(UnlockedSanae);
                        binaryWriter.Write(UnlockedYuu);
                    }
                }

                encodedScores = Convert.ToBase64String(memoryStream.ToArray());
            }

            // Opening with write access returns null when the key does not exist yet, so the key
            // is created on first save.
            var rk = Registry.CurrentUser.OpenSubKey(RegistryPath, true);
            if (rk == null)
                rk = Registry.CurrentUser.CreateSubKey(RegistryPath);
            rk.SetValue("Scores", encodedScores, RegistryValueKind.String);
            rk.Close();
        }

        public void SaveSettings()
        {
            var rk = Registry.CurrentUser.OpenSubKey(RegistryPath, true);
            if (rk == null)
                rk = Registry.CurrentUser.CreateSubKey(RegistryPath);
            // Enums are saved as their integer values, which LoadSettings casts back.
            rk.SetValue("WindowMode", (int)WindowMode, RegistryValueKind.DWord);
            rk.SetValue("Updates", (int)Updates, RegistryValueKind.DWord);
            rk.SetValue("Language", (int)Language, RegistryValueKind.DWord);
            rk.Close();
        }

        private void LoadScores()
        {
            string encodedScores = "";
            // A missing key or value leaves encodedScores empty. That decodes to no bytes and
            // takes the reset path below.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryPath, false);
            if (rk != null)
            {
                encodedScores = (string)rk.GetValue("Scores", "");
                rk.Close();
            }

            // Any failure while decoding, decrypting or reading resets every score and unlock to
            // zero instead of propagating. Examples are malformed Base64, bad padding, or too few
            // bytes.
            try
            {
                byte[] encrypted = Convert.FromBase64String(encodedScores);
                if (encrypted.Length == 0)
                {
                    //not generated
                    HiScoreKaede = 0;
                    HiScoreSanae = 0;
                    HiScoreYuu = 0;
                    UnlockedKaede = 0;
                    UnlockedSanae = 0;
                    UnlockedYuu = 0;
                    return;
                }
                using (MemoryStream memoryStream = new MemoryStream(encrypted))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, Algorithm.CreateDecryptor(scoresKey, scoresIV), CryptoStreamMode.Read))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(cryptoStream, Encoding.UTF8))
                        {
                            HiScoreKaede = binaryReader.ReadInt32();
                            HiScoreSanae = binaryReader.ReadInt32();
                            HiScoreYuu = binaryReader.ReadInt32();
                            UnlockedKaede = binaryReader.ReadInt32();
                            UnlockedSanae = binaryReader.ReadInt32();
                            UnlockedYuu = binaryReader.ReadInt32();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                HiScoreKaede = 0;
                HiScoreSanae = 0;
                HiScoreYuu = 0;
                UnlockedKaede = 0;
                UnlockedSanae = 0;
                UnlockedYuu = 0;
            }
        }

        private void LoadSettings()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryPath, false);
            // If the key is missing, every setting keeps the value set by the constructor, and
            // Language keeps its default enum value.
            if (rk != null)
            {
                // Each value falls back to its default when absent. The (int) cast expects the
                // DWORD type that SaveSettings writes.
                WindowMode = (WindowModeType)(int)rk.GetValue("WindowMode", (int)WindowModeType.FullScreen);
                Updates = (UpdatesType)(int)rk.GetValue("Updates",(int)UpdatesType.NotSet);
                // With no stored Language, the default depends on whether the current culture is
                // ja-JP. Any value other than English is then forced to Japanese, so only these
                // two are kept.
                Language = (UILanguage)(int)rk.GetValue("Language",CultureInfo.CurrentCulture.Name == "ja-JP" ? 0 : 1);
                if (Language != UILanguage.English)
                    Language = UILanguage.Japanese;
                rk.Close();
            }
        }
    }
}
