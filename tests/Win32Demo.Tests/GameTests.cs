/*
 * Integration tests on the built pack and a running Game: the pack index and resource provider
 * read, rewrite and miss files, the menu answers keys down to closing the window, the music room
 * loads, turns down and releases a track, and device loss from a minimized window is recovered
 * with textures reloaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Miko2.Core.Audio;
using Miko2.Core.Texture;
using Miko2.Game;
using Miko2.Game.Level;
using Miko2.Win32Demo.Game;
using Miko2.Win32Demo.Resources;
using Xunit;

namespace Win32Demo.Tests
{
    public class GameTests
    {
        [Fact]
        public void PackEntriesReadBackPlainAndGzippedAndAWrittenEntryReadsBack()
        {
            var list = ResourceList.Create();
            list.AddEntry("Data/a.txt", "0000.dat", 12);
            var saved = new MemoryStream();
            list.Save(saved);
            // Read back from the saved bytes, the index keeps the entry's size and stored name.
            var read = ResourceList.Create(new MemoryStream(saved.ToArray()));
            Assert.Equal(12, read.GetFileSize("Data/a.txt"));
            Assert.Equal("0000.dat", read.GetTranslatedFileName("Data/a.txt"));

            // Copies the files of the pack's data folder to a fresh place, so the write below
            // changes a copy and not the pack other tests share.
            var folder = Path.Combine(Path.GetTempPath(), "win32demo-copy-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Win32-Demo.Data"));
            foreach (var file in Directory.GetFiles(Path.Combine(Game.PackFolder, "Win32-Demo.Data")))
                File.Copy(file, Path.Combine(folder, "Win32-Demo.Data", Path.GetFileName(file)));
            System.Environment.CurrentDirectory = folder;
            // Created after the directory switch, so it reads the copy.
            var provider = new ResourceProvider();

            var font = File.ReadAllBytes(Path.Combine(Game.DataFolder, "files", "Data", "gothic24.txt"));
            using (var stream = provider.OpenBinaryFile("Data/gothic24.txt", out int size))
            {
                Assert.Equal(font.Length, size);
                Assert.Equal(font, new BinaryReader(stream).ReadBytes(size));
            }
            using (var stream = provider.OpenBinaryFile("Data/level1_kaede.sbw", out int size))
                Assert.Equal("level1", LevelData.FromStream(stream).Header.BGM);

            using (var stream = provider.OpenWriteFile("Data/gothic24.txt"))
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            using (var stream = provider.OpenBinaryFile("Data/gothic24.txt", out int size))
                Assert.Equal(new byte[] { 1, 2, 3 }, new BinaryReader(stream).ReadBytes(10));

            Assert.Throws<KeyNotFoundException>(() => provider.OpenBinaryFile("Data/missing.txt", out int size));
        }

        [Fact]
        public void MenuAnswersInputAndExitEndsTheLoop()
        {
            using (var game = new Game())
            {
                game.RunUntil(() => game.Tag.StartsWith("title"));
                Assert.Equal("bg_demo", game.State.CurrentBackgroundName);
                // Escape leaves the title too; D and A, like Right and Left, move between
                // sections, and Left from m_start reaches m_exit.
                game.Step(game.Tag, Keys.Escape, "m_start");
                game.Step("m_start", Keys.D, "m_practice");
                game.Step("m_practice", Keys.Right, "m_music");
                game.Step("m_music", Keys.Left, "m_practice");
                game.Step("m_practice", Keys.A, "m_start");
                game.Step("m_start", Keys.Left, "m_exit");
                game.Step("m_exit", Keys.Return, "x_confirm");
                // Escape from the confirmation returns to m_exit without closing.
                game.Step("x_confirm", Keys.Escape, "m_exit");
                game.Step("m_exit", Keys.Return, "x_confirm");
                game.Step("x_confirm", Keys.Return, "x_bye");
                game.RunUntil(() => game.Closed);
            }
        }

        [Fact]
        public void MusicRoomPlaysTurnsDownAndStopsItsTrackAndKeepsALockedItemShut()
        {
            // The whole test runs under CommaCulture, and the volume below is still expected to be
            // 0.3.
            using (new CommaCulture())
            using (var game = new Game())
            {
                game.ToMainMenu();
                game.Step("m_start", Keys.Right, "m_practice");
                game.Step("m_practice", Keys.Right, "m_music");
                game.Step("m_music", Keys.Return, "mu_1");
                // Right from mu_1 lands on mu_3, passing mu_2 by.
                game.Step("mu_1", Keys.Right, "mu_3");
                game.At("mu_3");
                // Return on mu_3 opens nothing: the next Step first waits for the menu to rest at
                // mu_3 again.
                game.Press(Keys.Return);
                game.Step("mu_3", Keys.Left, "mu_1");
                game.Step("mu_1", Keys.Return, "mu_play");
                game.RunUntil(() => game.Manager.CurrentResources.ContainsKey("music_room"));
                var track = (AudioStream)game.Manager.CurrentResources["music_room"];
                Assert.NotNull(track.Data);

                game.Press(Keys.Return);
                // The first voice in the track's data, read from its private field; the stub keeps
                // the volume last set.
                var voice = Game.Private<SharpDX.XAudio2.SourceVoice>(((System.Collections.IList)track.Data)[0], "sourceVoice");
                Assert.Equal(0.3f, voice.Volume);

                game.Step("mu_play", Keys.Escape, "m_music");
                // Leaving the room releases the track: both its resource entry and its data are
                // gone.
                Assert.False(game.Manager.CurrentResources.ContainsKey("music_room"));
                Assert.Null(track.Data);

                // A track asked for again while its earlier read still loads plays once read.
                var updateAudio = typeof(GameManager).GetMethod("UpdateAudio", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // All three commands are handled back to back with no frame between them.
                foreach (var command in new[] { "play music_room 0 0 true", "play level1 0 0 true", "play music_room 0 0 true" })
                {
                    game.State.TransientBGMCommand = command;
                    updateAudio.Invoke(game.Manager, null);
                }
                game.RunUntil(() => game.Manager.CurrentResources.ContainsKey("music_room"));
            }
        }

        [Fact]
        public void DeviceLostWhileMinimizedRecoversAndReloadsTextures()
        {
            using (var game = new Game())
            {
                game.RunUntil(() => game.Tag.StartsWith("title"));
                var textures = game.Manager.CurrentResources.Values.OfType<TextureStream>().ToList();
                Assert.NotEmpty(textures);

                game.Form.WindowState = FormWindowState.Minimized;
                // While the window is minimized the Direct3D stub fails Present; ten frames are
                // enough for the game to drop every texture.
                for (int i = 0; i < 10; i++)
                    game.Frame();
                Assert.DoesNotContain(game.Manager.CurrentResources.Values, v => v is TextureStream);

                game.Form.WindowState = FormWindowState.Normal;
                // Once restored the stub reports DeviceNotReset until Reset, so getting back as
                // many textures as before shows all were reloaded.
                game.RunUntil(() => game.Manager.CurrentResources.Values.OfType<TextureStream>().Count() == textures.Count);
                // Each reloaded texture is a live one, not one disposed at the loss.
                Assert.All(game.Manager.CurrentResources.Values.OfType<TextureStream>(), t => Assert.False(((SharpDX.Direct3D9.Texture)t.Data).IsDisposed));

                // The menu still answers keys after recovery.
                game.Step(game.Tag, Keys.Return, "m_start");
            }
        }
    }
}
