using System;
using System.Collections.Generic;

using SharpDX;

namespace Miko2.Util
{
    /// <summary>
    /// Provides methods for generating and calculating curves.
    /// </summary>
    public static class CurveMath
    {
        /// <summary>
        /// Cache key for one (order, count) pair. Equals and GetHashCode compare by value, so a
        /// fresh instance finds an existing cache entry.
        /// </summary>
        private class PolynomialEntry
        {
            public int Order;
            public int Count;

            public PolynomialEntry(int order, int count)
            {
                this.Order = order;
                this.Count = count;
            }

            public override bool Equals(object obj)
            {
                var other = obj as PolynomialEntry;
                return other != null && other.Order == this.Order && other.Count == this.Count;
            }

            public override int GetHashCode()
            {
                // Multiplying by 397 keeps swapped pairs apart, e.g. (3,10) gives 1191 ^ 10 = 1197
                // while (10,3) gives 3970 ^ 3.
                return (this.Order * 397) ^ this.Count;
            }
        }

        /// <summary>
        /// Returns the binomial coefficient of the order-th row and the value-th place.
        /// </summary>
        /// <param name="order">The row.</param>
        /// <param name="value">The place.</param>
        /// <returns>The binomial coefficient.</returns>
        private static float BinomialCoefficient(int order, int value)
        {
            // Out-of-range places count as zero, which ends the Pascal's-rule recursion at both
            // edges of each row; e.g. C(3,1) = C(2,0) + C(2,1) = 1 + 2 = 3.
            if (value < 0 || value > order)
                return 0;
            if (order == 0)
                return 1;

            // The cost grows exponentially with order, but each table is built only once per pair
            // through the cache.
            return BinomialCoefficient(order - 1, value - 1) + BinomialCoefficient(order - 1, value);
        }

        /// <summary>
        /// Returns the polynomial coefficients of an order-th curve represented by a set of control points.
        /// </summary>
        /// <param name="order">The polynomial order.</param>
        /// <param name="count">The control point count.</param>
        /// <returns>The coefficients.</returns>
        private static float[,] CalculatePolynomials(int order, int count)
        {
            // Row i holds the Bernstein weights at t = i / count, for count + 1 evenly spaced
            // samples; e.g. order 3, count 2 gives row 1 = 0.125, 0.375, 0.375, 0.125.
            var ret = new float[count + 1, order + 1];
            for (int i = 0; i <= count; i++)
            {
                // Count must be positive; with count 0 this is 0 / 0, which yields NaN.
                var v = (float)i / count;
                for (var j = 0; j <= order; j++)
                {
                    ret[i, j] = BinomialCoefficient(order, j) * Powi(v, j) * Powi(1 - v, order - j);
                }
            }

            return ret;
        }

        /// <summary>
        /// Static and shared by every caller, and entries are never removed. Callers get the cached
        /// array itself, so they must not modify it.
        /// </summary>
        private static Dictionary<PolynomialEntry, float[,]> polynomialsCache = new Dictionary<PolynomialEntry,float[,]>();

        private static float[,] GetPolynomials(int order, int count)
        {
            var e = new PolynomialEntry(order, count);

            if (polynomialsCache.ContainsKey(e))
                return polynomialsCache[e];
            else
            {
                var r = CalculatePolynomials(order, count);
                polynomialsCache.Add(e, r);
                return r;
            }
        }

        /// <summary>
        /// Returns the value of b to the power of n, where n is an integer >= 0.
        /// </summary>
        /// <param name="b">The base.</param>
        /// <param name="n">The exponent.</param>
        /// <returns>The result.</returns>
        private static float Powi(float b, int n)
        {
            // For n <= 0 the result is 1, so Powi(0, 0) = 1 gives the endpoints full weight at t =
            // 0 and t = 1.
            float r = 1;
            while (n > 0)
            {
                r *= b;
                n--;
            }
            return r;
        }

        /// <summary>
        /// Returns a 2D vector as a result of the application of a set of control points and a set of polynomial coefficients.
        /// </summary>
        /// <param name="controlPoints">The control points.</param>
        /// <param name="polynomials">The polynomial coefficients.</param>
        /// <param name="step">The index within the polynomial array.</param>
        /// <param name="order">The polynomial order.</param>
        /// <param name="startPoint">The start point in the control points (inclusive).</param>
        /// <returns>The result vector.</returns>
        private static PointF CalculatePoint2D(List<PointF> controlPoints, float[,] polynomials, int step, int order, int startPoint)
        {
            float x = 0, y = 0;
            for (int i = 0; i <= order; i++)
            {
                var o = startPoint + i;
                // Indices outside the list are skipped and add nothing to the sum.
                if (o >= 0 && o < controlPoints.Count)
                {
                    x += polynomials[step, i] * controlPoints[o].X;
                    y += polynomials[step, i] * controlPoints[o].Y;
                }
            }
            return new PointF(x, y);
        }

        /// <summary>
        /// Generates a set of discrete points on a curve represented by a set of control points with a given detail level.
        /// </summary>
        /// <param name="controlPoints">The control points.</param>
        /// <param name="order">The polynomial order.</param>
        /// <param name="count">The detail level.</param>
        /// <returns>Points on the curve.</returns>
        public static List<PointF> GetCurve2D(List<PointF> controlPoints, int order, int count)
        {
            var ret = new List<PointF>();
            // The start point is added once up front. Each segment's t = 0 sample would repeat the
            // previous segment's end point, so sampling starts at j = 1; an empty list throws
            // here.
            ret.Add(controlPoints[0]);
            var pols = GetPolynomials(order, count);
            // Segments share endpoints and advance by order, so order must be at least 1. Trailing
            // points that do not fill a segment are ignored. E.g. 7 points, order 3, count 10:
            // segments start at 0 and 3, giving 1 + 20 = 21 points.
            for (int i = 0; i < controlPoints.Count - order; i += order)
            {
                for (int j = 1; j <= count; j++)
                {
                    ret.Add(CalculatePoint2D(controlPoints, pols, j, order, i));
                }
            }
            return ret;
        }

        /// <summary>
        /// Generates a set of discrete points on a cubic curve represented by a set of control points with a given detail level.
        /// </summary>
        /// <param name="controlPoints">The control points.</param>
        /// <param name="precision">The detail level.</param>
        /// <returns>Points on the curve.</returns>
        public static List<PointF> GetCubicCurve(List<PointF> controlPoints, int precision)
        {
            // A cubic curve expects 3k + 1 control points, with k segments.
            return GetCurve2D(controlPoints, 3, precision);
        }

        /// <summary>
        /// Gets an interpolated point on a curve based on t{0,1}.
        /// </summary>
        public static PointF InterpolateCurve(List<PointF> curve, float t)
        {
            // t is clamped to [0, 1].
            t = (t < 0) ? 0 : (t > 1) ? 1 : t;
            var ct = UtilMath.Lerp(0, 1, 0, curve.Count - 1, t);
            // ct is treated as a fractional index; e.g. ct = 2.25 blends a quarter of the way from
            // curve[2] to curve[3].
            int first = (int)Math.Floor(ct), second = (int)Math.Ceiling(ct);

            if (first == second)
                return curve[first];

            float step = ct - first;

            return new PointF(curve[first].X + (curve[second].X - curve[first].X) * step,
                              curve[first].Y + (curve[second].Y - curve[first].Y) * step);
        }
    }
}
