namespace Miko2.Core.Texture
{
    /// <summary>
    /// Represents texture file.
    /// </summary>
    public class FileEntry
    {
        /// <summary>
        /// Gets or sets the file width.
        /// </summary>
        public ushort Width
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file height.
        /// </summary>
        public ushort Height
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileEntry"/> class.
        /// </summary>
        /// <param name="width">The file width.</param>
        /// <param name="height">The file height.</param>
        public FileEntry(ushort width, ushort height)
        {
            // Dimensions are ushort, so at most 65535 each.
            this.Width = width;
            this.Height = height;
        }
    }
}
