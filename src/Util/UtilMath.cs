/*
 * Small float helpers for interpolation, clamping and packing colors into ARGB integers.
 */
namespace Miko2.Util {
  public static class UtilMath {
    /// <summary>
    /// Maps x linearly from the start-end X range onto the Y range, e.g. Lerp(0, 10, 100, 200, 5)
    /// gives 150.
    /// </summary>
    public static float Lerp(float startX, float endX, float startY, float endY, float x) {
      return (x - startX) / (endX - startX) * (endY - startY) + startY;
    }
    public static float Clamp(float v, float min, float max) {
      if (v < min) return min;
      if (v > max) return max;
      return v;
    }
    public static int GetColor(float a, float r, float g, float b) {
      // Each channel truncates, so 0.5 scales to 127.5 and becomes 127.
      return GetColor256((int)Clamp(a * 255, 0, 255),
        (int)Clamp(r * 255, 0, 255),
        (int)Clamp(g * 255, 0, 255),
        (int)Clamp(b * 255, 0, 255));
    }
    public static int GetColor256(int a, int r, int g, int b) {
      return ((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | b & 255);
    }
  }
}
