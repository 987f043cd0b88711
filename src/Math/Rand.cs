/*
 * Static random helpers that all draw from one shared System.Random, which SetSeed replaces so
 * later sequences repeat for a given seed. Scalar helpers call it directly, while the shape, color
 * and Gaussian helpers build on RandomF, the shape ones by rejection sampling.
 */
using System;

namespace Velletra.Base.Math
{
    public static class Rand
    {
        public static void SetSeed(int seed)
        {
            random = new Random(seed);
        }
        public static float RandomF(float min, float max)
        {
            // NextDouble lies in [0, 1), so the result lies in [min, max) before float rounding;
            // e.g. min 2, max 6 and a draw of 0.5 give 4.
            return (float)random.NextDouble() * (max - min) + min;
        }
        /// <summary>
        /// Uniform in [0, 1).
        /// </summary>
        public static float RandomF()
        {
            return random.NextSingle();
        }
        public static float RandomTriangularF(float min, float max)
        {
            // Adding two uniform halves of the range gives a triangular distribution peaking at
            // the midpoint; for 0 to 10 each term is in [0, 5) and values near 5 are most likely.
            return ((float)random.NextDouble() * (max - min) * 0.5f) + ((float)random.NextDouble() * (max - min) * 0.5f) + min;
        }
        public static int RandomI(int min, int maxinclusive)
        {
            // Next excludes its upper bound, so the +1 makes maxinclusive reachable; RandomI(1, 6)
            // calls Next(1, 7).
            return random.Next(min, maxinclusive + 1);
        }
        public static bool RandomB()
        {
            return random.Next(0, 2) == 0;
        }
        public static Float2 RandomDisc(float radius)
        {
            Float2 vector = new Float2(RandomF(-radius, radius), RandomF(-radius, radius));
            // Points are drawn in the enclosing square and redrawn until inside the disc, which
            // keeps them uniform over its area; about pi/4 of draws are accepted.
            while (vector.Magnitude2() > radius * radius)
                vector = new Float2(RandomF(-radius, radius), RandomF(-radius, radius));
            return vector;
        }
        public static Float2 RandomAnnulus(float minradius, float maxradius)
        {
            if (minradius >= maxradius)
                return Float2.Origin;

            Float2 vector = new Float2(RandomF(-maxradius, maxradius), RandomF(-maxradius, maxradius));
            float outerRadius2 = maxradius * maxradius;
            float innerRadius2 = minradius * minradius;
            while (vector.Magnitude2() > outerRadius2 || vector.Magnitude2() < innerRadius2)
                vector = new Float2(RandomF(-maxradius, maxradius), RandomF(-maxradius, maxradius));
            return vector;
        }
        public static Float3 RandomSphere()
        {
            Float3 vector = RandomCube(1);
            if (vector.Magnitude2() > 1)
                return RandomSphere();
            return vector;
        }
        public static Float3 RandomShell()
        {
            return RandomSphere().Normalize();
        }
        public static Float3 RandomCube(float size)
        {
            return new Float3(RandomF(-size, size), RandomF(-size, size), RandomF(-size, size));
        }
        public static float RandomGaussian(float mean, float stddev)
        {
            // Subtracting from 1 maps [0, 1) to (0, 1], so Log never receives zero in this
            // Box-Muller step.
            double u1 = 1.0 - RandomF(0, 1);
            double u2 = 1.0 - RandomF(0, 1);
            double randomValue = System.Math.Sqrt(-2.0 * System.Math.Log(u1)) * System.Math.Sin(2.0 * System.Math.PI * u2);
            return (float)(mean + stddev * randomValue);
        }
        public static Color4F RandomColor(float alpha)
        {
            return new Color4F(RandomF(0, 1), RandomF(0, 1), RandomF(0, 1), alpha);
        }
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            char[] stringChars = new char[length];
            for (int i = 0; i < length; i++)
            {
                stringChars[i] = chars[random.Next(chars.Length)];
            }

            // Convert the character array back into a string
            return new String(stringChars);
        }
        private static Random random = new Random();
    }
}
