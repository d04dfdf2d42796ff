/*
 * Mutable rectangle of four floats, a position X, Y plus Width and Height, with no validation.
 */
using SharpDX;

namespace Miko2.Util
{
    public struct RectangleF
    {
        public float X, Y, Width, Height;

        public RectangleF(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }
    }
}
