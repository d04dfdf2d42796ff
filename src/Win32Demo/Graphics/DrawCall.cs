namespace Miko2.Win32Demo.Graphics
{
    /// <summary>
    /// A call to <see cref="SharpDX.Direct3D9.Device.DrawPrimitives(SharpDX.Direct3D9.PrimitiveType, int, int)"/>
    /// </summary>
    public class DrawCall
    {
        /// <summary>
        /// Gets or sets the texture ID of the draw call.
        /// </summary>
        public int TextureID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the vertex index of the draw call.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the vertex count of the draw call.
        /// </summary>
        public int Count
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawCall"/> class.
        /// </summary>
        /// <param name="textureID">The texture ID of the draw call.</param>
        /// <param name="index">The vertex index of the draw call.</param>
        /// <param name="count">The vertex count of the draw call.</param>
        public DrawCall(int textureID, int index, int count)
        {
            // Index is the first vertex in the shared vertex buffer, and Count is in vertices, not
            // triangles. SceneDrawer draws Count / 3 triangles.
            this.TextureID = textureID;
            this.Index = index;
            this.Count = count;
        }
    }
}
