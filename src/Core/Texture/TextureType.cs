namespace Miko2.Core.Texture
{
    using System.Collections.Generic;

    /// <summary>
    /// Single texture definition class.
    /// </summary>
    public class TextureType
    {
        /// <summary>
        /// Gets or sets the dictionary of animations.
        /// </summary>
        public Dictionary<byte, TextureAnimation> Animations
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureType"/> class.
        /// </summary>
        public TextureType()
        {
            // Animations are keyed by a one-byte ID, so at most 256 per type.
            this.Animations = new Dictionary<byte, TextureAnimation>();
        }
    }
}
