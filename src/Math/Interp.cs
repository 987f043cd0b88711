namespace Velletra.Base.Math
{
    public static class Interp
    {
        /// <summary>
        /// interp is not clamped: 0 gives a, 1 gives b, and 2 extrapolates to 2b - a.
        /// </summary>
        public static float Lerp(float a, float b, float interp)
        {
            return a * (1f - interp) + b * interp;
        }

        /// <summary>
        /// Lerps each channel, alpha included, without clamping.
        /// </summary>
        public static Color4F Lerp(Color4F a, Color4F b, float interp)
        {
            return new Color4F(Lerp(a.r, b.r, interp), Lerp(a.g, b.g, interp), Lerp(a.b, b.b, interp), Lerp(a.a, b.a, interp));
        }

        /// <summary>
        /// The inverse of Lerp: min gives 0 and max gives 1. Not clamped.
        /// </summary>
        public static float InvLerp(float value, float min, float max)
        {
            return (value - min) / (max - min);
        }

        /// <summary>
        /// Steps from toward to by at most by, stopping at to rather than passing it.
        /// </summary>
        public static float MoveFromTo(float from, float to, float by)
        {
            if (to > from)
                return System.Math.Min(from + by, to);
            return System.Math.Max(from - by, to);
        }
    }
}
