/*
 * Parses a line-based text description of texture atlases into a TextureData. Each line is split
 * on spaces and its first word picks the action. Later lines attach to the most recently declared
 * type and animation, so order matters: "type" must come before its "animation" lines, and
 * "animation" must come before "file" and "rect". A "filedef" for a texture must also appear
 * before any "rect" that uses it. Blank lines and lines whose first word starts with '#' are
 * skipped, and unknown keywords are ignored.
 */
using System;
using System.Globalization;
using Miko2.Util;
using System.IO;

namespace Miko2.Core.Texture
{
    public static class TextureDataTextReader
    {
        public static TextureData FromStream(Stream stream)
        {
            TextureType currentType = null;
            TextureAnimation currentAnimation = null;
            TextureData data = new TextureData();
            using (var reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var cols = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // cols[0] always has at least one character, because RemoveEmptyEntries drops
                    // empty pieces.
                    if (cols.Length == 0 || cols[0][0] == '#')
                        continue;
                    switch (cols[0])
                    {
                        case "type":
                            currentType = new TextureType();
                            // cols[1] is read unconditionally, so a keyword with no name after it
                            // throws IndexOutOfRangeException.
                            data.Objects.Add(TextureInfo.GetObjectID(cols[1]), currentType);
                            break;
                        case "animation":
                            currentAnimation = new TextureAnimation();
                            currentType.Animations.Add(TextureInfo.GetAnimationID(cols[1]), currentAnimation);
                            break;
                        case "file":
                            currentAnimation.SourceFileID = TextureInfo.GetTextureID(cols[1]);
                            break;
                        case "rect":
                            // Looks up the size registered by "filedef" for this animation's
                            // source file, so a "file" line must already have set SourceFileID.
                            var f = data.Files[currentAnimation.SourceFileID];
                            // The fields are x, y, width and height, converted using the source
                            // file's size. They are read with the invariant culture, so "0.5"
                            // reads the same in every locale.
                            currentAnimation.Frames.Add(FrameEntry.FromRect(float.Parse(cols[1], CultureInfo.InvariantCulture), float.Parse(cols[2], CultureInfo.InvariantCulture), float.Parse(cols[3], CultureInfo.InvariantCulture), float.Parse(cols[4], CultureInfo.InvariantCulture), f.Width, f.Height));
                            break;
                        case "filedef":
                            // Width and height are parsed as 16-bit unsigned values, so anything
                            // outside 0 to 65535 throws.
                            data.Files.Add(TextureInfo.GetTextureID(cols[1]), new FileEntry(UInt16.Parse(cols[2]), UInt16.Parse(cols[3])));
                            break;
                    }
                }
            }
            return data;
        }
    }
}
