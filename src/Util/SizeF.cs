/*
 * Mutable float width and height pair; DrawList uses it as scale.
 */
namespace Miko2.Util
{
    public struct SizeF
    {
        public float Width, Height;

        public SizeF(float width, float height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
