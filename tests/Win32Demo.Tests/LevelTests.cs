/*
 * Checks the level format in both forms. The text reader turns the Level string into LevelData,
 * the binary writer stores that data, and the binary reader loads it either whole or frame by
 * frame. The text is always the source, so each binary check also relies on the text reader being
 * right.
 */
using System.IO;
using System.Linq;
using System.Text;
using Miko2.Core.Texture;
using Miko2.Game.Level;
using Xunit;

namespace Win32Demo.Tests
{
    public class LevelTests
    {
        // Header, two frames (an enemy and a bullet in the first), then two events out of order.
        internal const string Level = "bgm_test\n3\n-0.3\n0\n0.3\n1\nkaede\n" +
            "0\n1\nenemy_a\n1\n10\n20\n0\n1\n1\n-1\nidle\n1\nbullet_a\n0\n-200\n0\n1\n1\n-1\nidle\n0\n8\n0\n0\n" +
            "0\n0\n0\n0\n0\n-1\n" +
            "2\n5\n1\nvoice v1\n0\n1\ntag start 0\n";

        private static LevelData ReadText()
        {
            return LevelTextReader.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(Level)));
        }

        private static byte[] ToBinary(LevelData level)
        {
            var stream = new MemoryStream();
            LevelBinaryWriter.ToStream(stream, level);
            // ToArray copies all written bytes whatever the stream's position, so no rewind is
            // needed before reading.
            return stream.ToArray();
        }

        [Fact]
        public void TextReaderReadsHeaderFramesSortedFooterAndRequiredAnimations()
        {
            var level = ReadText();

            Assert.Equal("bgm_test", level.Header.BGM);
            Assert.Equal(new[] { -0.3f, 0f, 0.3f }, level.Header.Rails);
            Assert.Equal(1, level.Header.InitialRail);
            Assert.Equal(TextureInfo.GetObjectID("kaede"), (ushort)level.Header.CharacterID);
            Assert.Equal(2, level.Frames.Count);
            Assert.Equal(8f, level.Frames[0].Bullets[0].Radius);
            // The events come back sorted by frame, 0 then 5, though the text lists frame 5 first.
            Assert.Equal(new[] { 0, 5 }, level.Footer.Events.Select(e => (int)e.Frame));
            Assert.Equal("tag start 0", level.Footer.Events[0].Params[0]);

            // kaede needs straight, left and right even though the level text names none of them,
            // so the reader adds them for the character.
            var kaede = level.RequiredAnimations[TextureInfo.GetObjectID("kaede")];
            Assert.Equal(new[] { "straight", "left", "right" }.Select(TextureInfo.GetAnimationID).OrderBy(x => x), kaede.OrderBy(x => x));
            // The bullet's idle animation comes from its entry in the first frame.
            Assert.Contains(TextureInfo.GetAnimationID("idle"), level.RequiredAnimations[TextureInfo.GetObjectID("bullet_a")]);
        }

        [Fact]
        public void TextReadersReadDecimalsAlikeUnderACommaCulture()
        {
            using (new CommaCulture())
            {
                // The rails are written with dots; under de-DE they must still read as -0.3, 0 and
                // 0.3.
                Assert.Equal(new[] { -0.3f, 0f, 0.3f }, ReadText().Header.Rails);
                var texture = TextureDataTextReader.FromStream(new MemoryStream(Encoding.UTF8.GetBytes("filedef comma_t.png 256 128\ntype obj_comma\nanimation idle\nfile comma_t.png\nrect 0.5 0 63.5 32\n")));
                Assert.Equal(63.5f, texture.Objects[TextureInfo.GetObjectID("obj_comma")].Animations[TextureInfo.GetAnimationID("idle")].Frames[0].Width);
            }
        }

        [Fact]
        public void TextReaderRejectsAMalformedNumber()
        {
            // Puts a word where the number just before the rails stands.
            var broken = Level.Replace("\n3\n-0.3", "\nthree\n-0.3");
            Assert.ThrowsAny<System.FormatException>(() => LevelTextReader.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(broken))));
        }

        [Fact]
        public void BinaryWriteThenReadWhole()
        {
            var level = LevelData.FromStream(new MemoryStream(ToBinary(ReadText())));

            Assert.Equal("bgm_test", level.Header.BGM);
            Assert.Equal(2, level.Frames.Count);
            var enemy = level.Frames[0].Enemies[0];
            Assert.True(enemy.Enabled);
            Assert.Equal(10f, enemy.Position.X);
            Assert.Equal(-200f, level.Frames[0].Bullets[0].Position.Y);
            Assert.Equal(2, level.Footer.Events.Count);
            // Three objects need animations: kaede, enemy_a and bullet_a.
            Assert.Equal(3, level.RequiredAnimations.Count);
        }

        [Fact]
        public void BinaryReadStreamedPreloadsFramesAndDropsPassedOnes()
        {
            var level = LevelData.FromStreamStreamed(new MemoryStream(ToBinary(ReadText())));
            Assert.Equal(2, level.TotalFrameCount);
            // A streamed level knows its frame count but holds no frames until Preload.
            Assert.Empty(level.Frames);

            // Preloading up to frame 1 loads that frame and drops frame 0 as passed, leaving null
            // at its index.
            level.Preload(1);
            Assert.Null(level.Frames[0]);
            Assert.Empty(level.Frames[1].Bullets);

            // Streaming is stopped before Free, and Free leaves the frame list empty.
            level.StopStreaming();
            level.Free();
            Assert.Empty(level.Frames);
        }

        [Fact]
        public void TruncatedBinaryThrows()
        {
            var bytes = ToBinary(ReadText());
            // Cutting off the last four bytes makes the reader run out of data and throw rather
            // than return a partial level.
            Assert.Throws<EndOfStreamException>(() => LevelData.FromStream(new MemoryStream(bytes, 0, bytes.Length - 4)));
        }
    }
}
