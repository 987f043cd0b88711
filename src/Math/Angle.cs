/*
 * Converts between degrees and radians and handles angle wrap-around in radians. Each wrapping
 * method adds or subtracts whole turns of TAUf until a value lies within PIf of a reference, which
 * is zero for Constrain. Lerp and MoveFromTo wrap the target this way before handing it to Interp,
 * so the motion takes the shorter way round.
 */
namespace Velletra.Base.Math
{
    public static class Angle
    {
        public const float PIf = (float)System.Math.PI;
        public const double TAU = System.Math.PI * 2.0;
        public const float TAUf = (float)TAU;

        /// <summary>
        /// Converts the given angle in degrees into an angle in radians.
        /// </summary>
        public static float DegreesToRadians(float degs)
        {
            return degs * PIf / 180.0f;
        }

        /// <summary>
        /// Converts the given angle in radians into an angle in degrees.
        /// </summary>
        public static float RadiansToDegrees(float rads)
        {
            return rads * 180.0f / PIf;
        }

        /// <summary>
        /// Example: from 3.0 to -3.0, the target is below 3.0 - PIf, so it becomes about 3.283, and
        /// halfway gives about 3.14 rather than 0. The result is not re-wrapped and can leave
        /// [-PIf, PIf].
        /// </summary>
        public static float Lerp(float fromRadians, float toRadians, float interp)
        {
            float start = fromRadians;
            float target = toRadians;
            while (target < start - PIf) { target += TAUf; }
            while (target > start + PIf) { target -= TAUf; }
            return Interp.Lerp(start, target, interp);
        }

        public static float MoveFromTo(float fromRadians, float toRadians, float by)
        {
            float start = fromRadians;
            float target = toRadians;
            while (target < start - PIf) { target += TAUf; }
            while (target > start + PIf) { target -= TAUf; }
            return Interp.MoveFromTo(start, target, by);
        }

        /// <summary>
        /// Non-finite input returns 0. Otherwise each loop pass moves one full turn, so 7.0 becomes
        /// about 0.717.
        /// </summary>
        public static float Constrain(float r)
        {
            if (float.IsInfinity(r) || float.IsNaN(r))
                return 0;
            while (r < -PIf) { r += TAUf; };
            while (r > PIf) { r -= TAUf; };
            return r;
        }

        /// <summary>
        /// A non-finite v falls back to to, while a non-finite to returns 0.
        /// </summary>
        public static float ConstrainRelativeTo(float v, float to)
        {
            if (float.IsInfinity(v) || float.IsNaN(v))
                v = to;
            if (float.IsInfinity(to) || float.IsNaN(to))
                return 0;
            while (v < to - PIf) { v += TAUf; };
            while (v > to + PIf) { v -= TAUf; };
            return v;
        }

        /// <summary>
        /// Gives the signed shortest difference, within [-PIf, PIf]. For a 0.1 and b 6.2, b wraps
        /// to about -0.083, giving about -0.183.
        /// </summary>
        public static float SmallestAngleBetween(float aRad, float bRad)
        {
            bRad = ConstrainRelativeTo(bRad, aRad);
            return bRad - aRad;
        }

        //Returns an angle that is within PI of relativeTo
        public static float GetAngleWithinPiOf(float inputRad, float relativeToRad)
        {
            float newRad = inputRad;
            if (float.IsInfinity(newRad) || float.IsNaN(newRad))
                return relativeToRad;

            while (newRad > relativeToRad + PIf)
            {
                newRad -= TAUf;
            }
            while (newRad < relativeToRad - PIf)
            {
                newRad += TAUf;
            }
            return newRad;
        }
	}
}
