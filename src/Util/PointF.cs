namespace Miko2.Util
{
    /// <summary>
    /// Mutable value type with public fields: X and Y give the position.
    /// </summary>
    public struct PointF
    {
        public float X, Y;

        public PointF(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
