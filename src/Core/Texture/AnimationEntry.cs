namespace Miko2.Core.Texture
{
    /// <summary>
    /// Animation source rectangle class.
    /// </summary>
    public class AnimationEntry
    {
        /// <summary>
        /// Gets or sets the source texture ID.
        /// </summary>
        public byte TextureID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the source rectangle.
        /// </summary>
        public FrameEntry SourceRectangle
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationEntry"/> class.
        /// </summary>
        /// <param name="textureID">Texture ID.</param>
        /// <param name="sourceRectangle">Texture source rectangle.</param>
        public AnimationEntry(byte textureID, FrameEntry sourceRectangle)
        {
            // The ID names the texture file that the source rectangle's coordinates refer to.
            this.TextureID = textureID;
            this.SourceRectangle = sourceRectangle;
        }
    }
}
