/*
 * Covers the Windows audio and window layers: Ogg decoding to raw samples, the position the audio
 * provider reports for a finished background track, and how MainForm sets its title, size and
 * border from Settings.
 */
using System.IO;
using System.Windows.Forms;
using Miko2.Core.Audio;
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
            // The sample files are read from the Data folder beside the test binaries.
            var pcm = OggDecoder.Decode(File.ReadAllBytes(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", file)), out int decodedChannels);

            Assert.Equal(channels, decodedChannels);
            // Each sample takes two bytes per channel, so 22050 stereo samples give 22050 × 2 × 2
            // = 88200 bytes.
            Assert.Equal(samples * 2 * channels, pcm.Length);
        }

        private static AudioStream Track(string name)
        {
            // A tenth of a second of 16-bit mono silence at 44100 Hz.
            return new AudioStream(name, null, 0) { IntermediateBuffer = new byte[8820], SampleCount = 4410, SamplingRate = 44100, BitDepth = 16 };
        }

        [Fact]
        public void APlayedOutBgmStaysAtItsEndBesideAStreamThatStoppedPlaying()
        {
            var audio = new AudioProvider();
            var bgm = Track("bgm_t");
            audio.PrepareBGM(bgm);
            audio.PlayBGM();
            var sfx = Track("sfx_t");
            audio.PlayAudio(sfx);
            // The effect's Data is cleared after it starts, so it stands for a stream that stopped
            // playing.
            sfx.Data = null;
            // 300 ms is well past the tenth of a second that both tracks last.
            System.Threading.Thread.Sleep(300);

            audio.Update();
            // The finished bgm reports its last sample, 4410, rather than going back to 0.
            Assert.Equal(4410, audio.GetBGMPosition());
        }

        [Theory]
        [InlineData(Settings.WindowModeType.Wide, UILanguage.English, 1280, FormBorderStyle.FixedDialog, "Miko Gakkou: Second Year (demo)")]
        [InlineData(Settings.WindowModeType.Square, UILanguage.Japanese, 960, FormBorderStyle.FixedDialog, "巫女学校～2年生（体験版）")]
        [InlineData(Settings.WindowModeType.FullScreen, UILanguage.English, 0, FormBorderStyle.None, "Miko Gakkou: Second Year (demo)")]
        public void GameWindowIsTitledSizedAndBorderedByTheSettings(Settings.WindowModeType mode, UILanguage language, int width, FormBorderStyle border, string title)
        {
            TestRegistry.Clear();
            // This Settings is built in memory and never saved; only the cleared registry lies
            // behind it.
            var settings = new Settings { WindowMode = mode, Language = language };
            // As GameManager does: the graphics provider sizes the settings before the window reads them.
            new GraphicsProvider(settings);
            using (var form = new MainForm())
            {
                form.Initialize(settings);

                Assert.Equal(title, form.Text);
                Assert.Equal(border, form.FormBorderStyle);
                // Width 0 marks full screen, where the client area matches the primary screen; the
                // windowed modes are 720 high.
                Assert.Equal(width == 0 ? Screen.PrimaryScreen.Bounds.Width : width, form.ClientSize.Width);
                Assert.Equal(width == 0 ? Screen.PrimaryScreen.Bounds.Height : 720, form.ClientSize.Height);
                Assert.NotNull(form.Icon);
            }
        }
    }
}
