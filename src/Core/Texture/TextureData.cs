namespace Miko2.Core.Texture
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Miko2.Util;

    /// <summary>
    /// Collection of multiple <see cref="TextureType"/> animations and <see cref="FileEntry"/> files.
    /// </summary>
    public class TextureData
    {
        /// <summary>
        /// Gets or sets the list of texture types.
        /// </summary>
        public Dictionary<ushort, TextureType> Objects
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of texture files.
        /// </summary>
        public Dictionary<byte, FileEntry> Files
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TextureData"/> class.
        /// </summary>
        public TextureData()
        {
            this.Objects = new Dictionary<ushort, TextureType>();
            this.Files = new Dictionary<byte, FileEntry>();
        }

        /// <summary>
        /// Gets the list of textures necessary to render the given animations.
        /// </summary>
        /// <param name="animations">The objects and animations to search.</param>
        /// <returns>The list of textures.</returns>
        public List<byte> GetTextureList(Dictionary<ushort, HashSet<byte>> animations)
        {
            // The set removes repeated file IDs. The order of the returned list is not defined.
            HashSet<byte> textureIndices = new HashSet<byte>();
            foreach (ushort key in animations.Keys)
            {
                foreach (byte animation in animations[key])
                {
                    // An object or animation ID absent from the data throws KeyNotFoundException.
                    textureIndices.Add(this.Objects[key].Animations[animation].SourceFileID);
                }
            }

            return textureIndices.ToList();
        }

        /// <summary>
        /// Gets an animation entry.
        /// </summary>
        /// <param name="objectID">The object ID to search for.</param>
        /// <param name="animationID">The animation ID to search for.</param>
        /// <param name="time">The time for animation to play at.</param>
        /// <returns>An <see cref="AnimationEntry"/> instance.</returns>
        public AnimationEntry GetAnimationEntry(ushort objectID, byte animationID, float time)
        {
            TextureAnimation animation = this.Objects[objectID].Animations[animationID];
            return new AnimationEntry(animation.SourceFileID, animation.GetSourceRectangle(time));
        }

        /// <summary>
        /// Creates a <see cref="TextureData"/> object from a stream.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <returns>The <see cref="TextureData"/> object.</returns>
        public static TextureData FromStream(Stream stream)
        {
            return TextureDataBinaryReader.FromStream(stream);
        }

        /// <summary>
        /// Merges the selected texture datas to create a single data set.
        /// </summary>
        /// <param name="items">The data sets to merge.</param>
        /// <returns>The result of all the merges.</returns>
        public static TextureData Merge(params TextureData[] items)
        {
            // A key present in more than one input throws ArgumentException. The result shares the
            // TextureType and FileEntry objects of its inputs.
            TextureData result = new TextureData();
            foreach (TextureData item in items)
            {
                foreach (KeyValuePair<ushort, TextureType> pair in item.Objects)
                {
                    result.Objects.Add(pair.Key, pair.Value);
                }

                foreach (KeyValuePair<byte, FileEntry> pair in item.Files)
                {
                    result.Files.Add(pair.Key, pair.Value);
                }
            }

            return result;
        }
    }
}
