/*
 * Collects stateless math helpers: wrapping, clamping, tolerance comparisons, range measures,
 * mapping pixel coordinates to device coordinates, a quadratic solver and replacements for
 * non-finite values. The methods are independent of each other. Several are extension methods on
 * float, double, Float2, Int2, Float3, Float4 and Color4F.
 */
namespace Velletra.Base.Math
{
    using System;

    public static class Helpers
    {
        /// <summary>
        /// Gives a non-negative remainder for positive m: Mod(-1, 3) takes -1 % 3 = -1, adds 3 to
        /// get 2, and 2 % 3 = 2. An m of zero throws DivideByZeroException.
        /// </summary>
        public static int Mod(int x, int m)
        {
            return (x % m + m) % m;
        }
        /// <summary>
        /// Forces a value to be within [0,1].
        /// </summary>
        /// <param name="v">The value.</param>
        /// <returns>A value in [0..1]</returns>
        public static float Saturate(float v)
        {
            // NaN fails both comparisons and is returned unchanged.
            if (v < 0)
                return 0;
            else if (v > 1)
                return 1;
            return v;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool InRange(float v, float min, float max)
        {
            if (v < min) return false;
            if (v > max) return false;
            return true;
        }

        public static float SnapToRepeating(float targetMovement, float f, float f1)
        {
            return targetMovement;
        }

        public static float SnapToSingle(float targetMovement, float value, float threshold)
        {
            return targetMovement;
        }

        public static float Clamp(float val, float min, float max)
        {
            if (val < min)
                return min;
            if (val > max)
                return max;
            return val;
        }
        public static int Clamp(int val, int min, int max)
        {
            if (val < min)
                return min;
            if (val > max)
                return max;
            return val;
        }

        /// <summary>
        /// Inclusive on both sides: a difference of exactly epsilon still counts as equal.
        /// </summary>
        public static bool EqualsEpsilon(this float curr, float comp, float epsilon)
        {
            return curr <= comp + epsilon && curr >= comp - epsilon;
        }
        public static bool EqualsEpsilon(this Float3 curr, Float3 comp, float epsilon)
        {
            return EqualsEpsilon(curr.X, comp.X, epsilon) && EqualsEpsilon(curr.Y, comp.Y, epsilon) && EqualsEpsilon(curr.Z, comp.Z, epsilon);
        }

        /// <summary>
        /// Wraps into [min, max). Float % keeps the dividend's sign, so a negative remainder gets
        /// one range added. Example: 370 in [0, 360) gives 10, and -10 gives 350.
        /// </summary>
        public static float Loop(float cur, float min, float max)
        {
            float rem = (cur - min) % (max - min);
            if (rem < 0)
                rem += (max - min);
            return min + rem;
        }

        public static float LoopWithLoopCounts(float cur, float min, float max, out int loopCount)
        {
            float rem = (cur - min) % (max - min);
            // Counts whole ranges removed, e.g. cur 730 in [0, 360) gives 10 with loopCount 2; a
            // negative remainder adds one range back, so cur -10 gives 350 with loopCount -1.
            loopCount = (int)Math.Round((cur - min - rem) / (max - min));
            if (rem < 0)
            {
                rem += (max - min);
                loopCount--;
            }
            return min + rem;
        }

        /// <summary>
        /// Measures how far val has travelled from start toward end, in either direction, clamped
        /// to [0, |end - start|]. Example: start 10, end 0 and val 4 give 6, while val 12 gives 0.
        /// </summary>
        public static float ThroughRange(float start, float end, float val)
        {
            if (start < end)
            {//in the case of start < end, clamp val to start and end
                if (val < start)
                    return 0;
                if (val > end)
                    return end - start;
                //else
                return Math.Abs(val - start);
            }
            else if (start > end)
            {//in the case of end < start, clamp val to start and end (but different order)

                if (val > start)
                    return 0;
                if (val < end)
                    return start - end;
                //else
                return start - val;
            }
            else
            {
                return 0;//start == end, no distance goes through range
            }
        }

        /// <summary>
        /// Maps pixel coordinates to [-1, 1] and flips Y, so pixel row 0 becomes +1. Example: at
        /// 1920 wide, x 960 gives 0 and x 0 gives -1.
        /// </summary>
        public static Float2 ToDeviceCoords(this Float2 pixelCoord, Int2 resolution)
        {
            return new Float2(
                pixelCoord.x / resolution.x * 2 - 1,
                (resolution.y - pixelCoord.y) / resolution.y * 2 - 1);
        }
        public static Float2 ToDeviceCoords(this Int2 pixelCoord, Int2 resolution)
        {
            return new Float2(pixelCoord).ToDeviceCoords(resolution);
        }

        /// <summary>
        /// Requires a difference strictly below the tolerance, which defaults to 1e-4 for floats
        /// and 1e-6 for doubles.
        /// </summary>
        public static bool Matches(Single f1, Single f2)
        {
            return Math.Abs(f2 - f1) < 0.0001f;
        }
        public static bool Matches(Double f1, Double f2)
        {
            return Math.Abs(f2 - f1) < 0.000001;
        }
        public static bool Matches(Single f1, Single f2, Single eps)
        {
            return Math.Abs(f2 - f1) < eps;
        }
        public static bool Matches(Double f1, Double f2, Double eps)
        {
            return Math.Abs(f2 - f1) < eps;
        }

        /// <summary>
        /// Without real roots, returns false and leaves both outputs equal to c. x1 takes the plus
        /// root: a 1, b -3, c 2 gives x1 2 and x2 1.
        /// </summary>
        public static bool SolveQuadratic(float a, float b, float c, out float x1, out float x2)
        {
            x1 = c;
            x2 = c;

            float insidePart = b * b - 4 * a * c;
            if (insidePart < 0)
                return false;

            x1 = (-b + (float)Math.Sqrt(insidePart)) / (2 * a);
            x2 = (-b - (float)Math.Sqrt(insidePart)) / (2 * a);

            return true;
        }

        /// <summary>
        /// Normalizes the weights first, and a zero total weight returns p1. Example: p1 2 with w1
        /// 1 and p2 6 with w2 3 give 0.5 + 4.5 = 5.
        /// </summary>
        public static float WeightedAverage(float p1, float w1, float p2, float w2)
        {
            float totWeight = w1 + w2;
            if (totWeight == 0)
                return p1;

            return p1 * (w1 / totWeight) + p2 * (w2 / totWeight);
        }


        /// <summary>
        /// Throws InvalidOperationException when called with no arguments.
        /// </summary>
        public static float Min(params float[] vs)
        {
            if (vs.Length == 0)
                throw new InvalidOperationException();
            float curMin = vs[0];
            for(int i = 1; i < vs.Length; i++)
            {
                curMin = vs[i] < curMin ? vs[i] : curMin;
            }
            return curMin;
        }
        public static float Max(params float[] vs)
        {
            if (vs.Length == 0)
                throw new InvalidOperationException();
            float curMax = vs[0];
            for (int i = 1; i < vs.Length; i++)
            {
                curMax = vs[i] > curMax ? vs[i] : curMax;
            }
            return curMax;
        }

        /// <summary>
        /// Splits v so that v = m * 2^exp with |m| in [0.5, 1). Example: 6 gives exp floor(1 +
        /// 2.585) = 3 and m 0.75; 8 gives exp 4 and m 0.5. Zero gives 0 with exp 0.
        /// </summary>
        public static float Frexp(float v, out int exp)
        {
            if (v == 0)
                exp = 0;
            else
                exp = (int)Math.Floor(1 + Math.Log2(Math.Abs(v)));
            return v * (float)Math.Pow(2, -exp);
        }

        /// <summary>
        /// Returns the nearest power of 2 to the given value
        /// </summary>
        public static int NearestPowerOfTwo(int v)
        {
            // Rounds in log space, so the split point is the geometric mean of neighbouring
            // powers: 3 gives 4, 5 gives 4 and 6 gives 8. Values up to 1 give 1.
            if (v <= 1)
                return 1;

            return (int)Math.Round(Math.Pow(2, Math.Round(Math.Log(v, 2))));
        }

        /// <summary>
        /// Replaces NaN and either infinity with the fallback.
        /// </summary>
        public static float ResolveFinite(this float v, float ifNotFinite = 0.0f)
        {
            if (float.IsInfinity(v) || float.IsNaN(v))
                return ifNotFinite;
            else
                return v;
        }
        public static double ResolveFinite(this double v, double ifNotFinite = 0.0)
        {
            if (double.IsInfinity(v) || double.IsNaN(v))
                return ifNotFinite;
            else
                return v;
        }
        /// <summary>
        /// Checks each component on its own, and a null fallback uses 0 for every replaced
        /// component.
        /// </summary>
        public static Float3 ResolveFinite(this Float3 v, Float3? ifNotFinite)
        {
            return new Float3(
                v.X.ResolveFinite(ifNotFinite?.X ?? 0.0f),
                v.Y.ResolveFinite(ifNotFinite?.Y ?? 0.0f),
                v.Z.ResolveFinite(ifNotFinite?.Z ?? 0.0f));
        }
        public static Float4 ResolveFinite(this Float4 v, Float4? ifNotFinite)
        {
            return new Float4(
                v.X.ResolveFinite(ifNotFinite?.X ?? 0.0f),
                v.Y.ResolveFinite(ifNotFinite?.Y ?? 0.0f),
                v.Z.ResolveFinite(ifNotFinite?.Z ?? 0.0f),
                v.W.ResolveFinite(ifNotFinite?.W ?? 0.0f));
        }
        public static Color4F ResolveFinite(this Color4F v, Color4F? ifNotFinite)
        {
            return new Color4F(
                v.R.ResolveFinite(ifNotFinite?.R ?? 0.0f),
                v.G.ResolveFinite(ifNotFinite?.G ?? 0.0f),
                v.B.ResolveFinite(ifNotFinite?.B ?? 0.0f),
                v.A.ResolveFinite(ifNotFinite?.A ?? 0.0f));
        }
    }

}
