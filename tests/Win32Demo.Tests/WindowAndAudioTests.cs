using System.IO;
using System.Windows.Forms;
using Miko2.Interfaces;
using Miko2.Win32Demo;
using Miko2.Win32Demo.Audio;
using Miko2.Win32Demo.Game;
using Miko2.Win32Demo.Graphics;
using Xunit;

namespace Win32Demo.Tests
{
    public class WindowAndAudioTests
    {
        [Theory]
        [InlineData("mono_1s.ogg", 1, 44100)]
        [InlineData("stereo_half_s.ogg", 2, 22050)]
        public void OggDecoderGivesInterleaved16BitPcm(string file, int channels, int samples)
        {
            var pcm = OggDecoder.Decode(File.ReadAllBytes(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", file)), out int decodedChannels);

            Assert.Equal(channels, decodedChannels);
            Assert.Equal(samples * 2 * channels, pcm.Length);
        }

        [Theory]
        [InlineData(Settings.WindowModeType.Wide, UILanguage.English, 1280, FormBorderStyle.FixedDialog, "Miko Gakkou: Second Year (demo)")]
        [InlineData(Settings.WindowModeType.Square, UILanguage.Japanese, 960, FormBorderStyle.FixedDialog, "巫女学校～2年生（体験版）")]
        [InlineData(Settings.WindowModeType.FullScreen, UILanguage.English, 0, FormBorderStyle.None, "Miko Gakkou: Second Year (demo)")]
        public void GameWindowIsTitledSizedAndBorderedByTheSettings(Settings.WindowModeType mode, UILanguage language, int width, FormBorderStyle border, string title)
        {
            TestRegistry.Clear();
            var settings = new Settings { WindowMode = mode, Language = language };
            // As GameManager does: the graphics provider sizes the settings before the window reads them.
            new GraphicsProvider(settings);
            using (var form = new MainForm())
            {
                form.Initialize(settings);

                Assert.Equal(title, form.Text);
                Assert.Equal(border, form.FormBorderStyle);
                Assert.Equal(width == 0 ? Screen.PrimaryScreen.Bounds.Width : width, form.ClientSize.Width);
                Assert.Equal(width == 0 ? Screen.PrimaryScreen.Bounds.Height : 720, form.ClientSize.Height);
                Assert.NotNull(form.Icon);
            }
        }
    }
}
