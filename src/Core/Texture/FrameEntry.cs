namespace Miko2.Core.Texture
{
    using Miko2.Util;

    /// <summary>
    /// Defines an animation frame.
    /// </summary>
    public class FrameEntry
    {
        /// <summary>
        /// Coordinates for vertex 0.
        /// </summary>
        public PointF Vertex0;

        /// <summary>
        /// Coordinates for vertex 1.
        /// </summary>
        public PointF Vertex1;

        /// <summary>
        /// Coordinates for vertex 2.
        /// </summary>
        public PointF Vertex2;

        /// <summary>
        /// Coordinates for vertex 3.
        /// </summary>
        public PointF Vertex3;

        /// <summary>
        /// Width of the rectangle.
        /// </summary>
        public float Width;

        /// <summary>
        /// Height of the rectangle.
        /// </summary>
        public float Height;

        /// <summary>
        /// Creates a <see cref="FrameEntry"/> from a rectangle.
        /// </summary>
        /// <param name="x">Rect X.</param>
        /// <param name="y">Rect Y.</param>
        /// <param name="width">Rect width.</param>
        /// <param name="height">Rect height.</param>
        /// <param name="textureWidth">Texture width.</param>
        /// <param name="textureHeight">Texture height.</param>
        /// <returns>The created frame entry.</returns>
        public static FrameEntry FromRect(float x, float y, float width, float height, float textureWidth, float textureHeight)
        {
            // Due to the one-pixel adjustment that Miko 2 makes for files that are smaller than their actual size,
            // we need to adjust our rectangle a little bit. Miko 2's adjustment is 0.5f on each side.
            float pixelAdjustment = 0.5f;
            // The inset is skipped only when the rectangle exactly equals the texture size, using
            // exact float comparison.
            if (width == textureWidth && height == textureHeight)
            {
                pixelAdjustment = 0;
            }

            // Create the rectangle.
            float u = (x + pixelAdjustment) / textureWidth; // S addition to accomodate Miko 2's half-pixel adjustment.
            // Example: a 64x32 rectangle at 0,0 in a 256x256 texture gives u = 0.5/256 ≈ 0.00195
            // and p = 63/256 ≈ 0.246.
            float v = (y + pixelAdjustment) / textureHeight; // T addition to accomodate Miko 2's half-pixel adjustment.
            float p = (width - (pixelAdjustment * 2)) / textureWidth; // Width calculation. Removes the half-pixel adjustment from both sides.
            float q = (height - (pixelAdjustment * 2)) / textureHeight; // Height calculation. Removes the half-pixel adjustment from both sides.

            // Vertex0 and Vertex1 use the larger v and Vertex2 and Vertex3 the smaller. Width and
            // Height keep the pixel size, not texture coordinates.
            return new FrameEntry()
            {
                Width = width,
                Height = height,
                Vertex0 = new PointF(u, v + q),
                Vertex1 = new PointF(u + p, v + q),
                Vertex2 = new PointF(u, v),
                Vertex3 = new PointF(u + p, v),
            };
        }

        /// <summary>
        /// Creates a <see cref="FrameEntry"/> from a set of points.
        /// </summary>
        /// <param name="vertex0X">Vertex 0 x-coordinate.</param>
        /// <param name="vertex0Y">Vertex 0 y-coordinate.</param>
        /// <param name="vertex1X">Vertex 1 x-coordinate.</param>
        /// <param name="vertex1Y">Vertex 1 y-coordinate.</param>
        /// <param name="vertex2X">Vertex 2 x-coordinate.</param>
        /// <param name="vertex2Y">Vertex 2 y-coordinate.</param>
        /// <param name="vertex3X">Vertex 3 x-coordinate.</param>
        /// <param name="vertex3Y">Vertex 3 y-coordinate.</param>
        /// <param name="width">Width of the rectangle.</param>
        /// <param name="height">Height of the rectangle.</param>
        /// <returns>The created frame entry.</returns>
        public static FrameEntry FromPoints(float vertex0X, float vertex0Y, float vertex1X, float vertex1Y, float vertex2X, float vertex2Y, float vertex3X, float vertex3Y, float width, float height)
        {
            // No half-pixel inset is applied; the points are stored exactly as given.
            return new FrameEntry()
            {
                Vertex0 = new PointF(vertex0X, vertex0Y),
                Vertex1 = new PointF(vertex1X, vertex1Y),
                Vertex2 = new PointF(vertex2X, vertex2Y),
                Vertex3 = new PointF(vertex3X, vertex3Y),
                Width = width,
                Height = height,
            };
        }
    }
}
