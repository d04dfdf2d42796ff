namespace Miko2.Core.Texture
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines a single animation.
    /// </summary>
    public class TextureAnimation
    {
        /// <summary>
        /// Gets or sets the ID of the source file.
        /// </summary>
        public byte SourceFileID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of frames.
        /// </summary>
        public List<FrameEntry> Frames
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureAnimation"/> class.
        /// </summary>
        public TextureAnimation()
        {
            // Defaults to file 0 until set.
            this.SourceFileID = 0;
            this.Frames = new List<FrameEntry>();
        }

        /// <summary>
        /// Gets the source rectangle at a given time.
        /// </summary>
        /// <param name="time">The time for animation to play at.</param>
        /// <returns>The source rectangle for the animation at the specified time.</returns>
        internal FrameEntry GetSourceRectangle(float time)
        {
            // Time wraps every 1.0 and the fraction selects a frame. For example, 4 frames at time
            // 2.6 give 0.6 * 4 = 2.4, which is frame 2. Negative time or an empty frame list
            // throws.
            float singleFrameTime = (time % 1) * this.Frames.Count;
            return this.Frames[(int)singleFrameTime];
        }
    }
}
