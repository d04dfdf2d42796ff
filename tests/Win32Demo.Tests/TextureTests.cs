/*
 * Exercises texture sheet data. The text reader builds objects, animations and frames from a sheet
 * description. The results are then queried for needed textures and frame entries, written to
 * binary and read back, and merged. Name-to-ID tables are static in TextureInfo, and the binary
 * test clears them and expects the reader to rebuild them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Miko2.Core.Texture;
using Xunit;

namespace Win32Demo.Tests
{
    public class TextureTests
    {
        private const string Text = "# sheet\nfiledef sheet_t.png 256 128\ntype obj_t\nanimation idle\nfile sheet_t.png\nrect 0 0 64 32\nrect 64 0 64 32\n";

        private static TextureData ReadText(string text)
        {
            return TextureDataTextReader.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void TextReadThenAnimationEntryAndTextureList()
        {
            var data = ReadText(Text);
            ushort obj = TextureInfo.GetObjectID("obj_t");
            byte idle = TextureInfo.GetAnimationID("idle");

            // Asking which textures obj_t's idle animation needs gives only sheet_t.png's ID.
            Assert.Equal(new List<byte> { TextureInfo.GetTextureID("sheet_t.png") }, data.GetTextureList(new Dictionary<ushort, HashSet<byte>> { { obj, new HashSet<byte> { idle } } }));

            // Time 0.6 of two frames picks the second; the half-pixel inset applies.
            var entry = data.GetAnimationEntry(obj, idle, 0.6f);
            Assert.Equal(TextureInfo.GetTextureID("sheet_t.png"), entry.TextureID);
            // The second frame starts at pixel 64, and the half-pixel inset gives 64.5 / 256,
            // about 0.252, in texture space, while Width stays 64 pixels.
            Assert.Equal(64.5f / 256f, entry.SourceRectangle.Vertex0.X, 5);
            Assert.Equal(64f, entry.SourceRectangle.Width);

            // An animation the object lacks throws KeyNotFoundException instead of being skipped.
            Assert.Throws<KeyNotFoundException>(() => data.GetTextureList(new Dictionary<ushort, HashSet<byte>> { { obj, new HashSet<byte> { TextureInfo.GetAnimationID("missing_t") } } }));
        }

        [Fact]
        public void RectBeforeItsFileDefinitionThrows()
        {
            // The file named before the rect was never defined with filedef, so the lookup fails.
            Assert.Throws<KeyNotFoundException>(() => ReadText("type obj_u\nanimation idle\nfile other_u.png\nrect 0 0 1 1\n"));
        }

        [Fact]
        public void BinaryWriteThenReadKeepsNameTablesAndFrames()
        {
            var data = ReadText(Text);
            var stream = new MemoryStream();
            TextureDataBinaryWriter.ToStream(stream, data);
            var names = TextureInfo.objectMapping.Count;

            // With the name table emptied, reading the binary must rebuild it with the same entry
            // count.
            TextureInfo.objectMapping = null;
            var read = TextureData.FromStream(new MemoryStream(stream.ToArray()));

            Assert.Equal(names, TextureInfo.objectMapping.Count);
            ushort obj = TextureInfo.GetObjectID("obj_t");
            var frame = read.Objects[obj].Animations[TextureInfo.GetAnimationID("idle")].Frames[1];
            Assert.Equal(data.Objects[obj].Animations[TextureInfo.GetAnimationID("idle")].Frames[1].Vertex3.Y, frame.Vertex3.Y);
            Assert.Equal(128, read.Files[TextureInfo.GetTextureID("sheet_t.png")].Height);
        }

        [Fact]
        public void MergeJoinsSetsAndRejectsARepeatedObject()
        {
            var first = ReadText(Text);
            var second = ReadText("filedef other_t.png 32 32\ntype obj_t2\nanimation idle\nfile other_t.png\nrect 0 0 32 32\n");

            var merged = TextureData.Merge(first, second);
            // Both objects and both files are kept.
            Assert.Equal(2, merged.Objects.Count);
            Assert.Equal(2, merged.Files.Count);
            // A rect as large as its file gets no inset.
            Assert.Equal(1f, merged.Objects[TextureInfo.GetObjectID("obj_t2")].Animations[TextureInfo.GetAnimationID("idle")].Frames[0].Vertex1.X);

            // Merging a set with itself repeats obj_t and throws ArgumentException.
            Assert.Throws<ArgumentException>(() => TextureData.Merge(first, first));
        }
    }
}
