/*
 * Converts colour channels between byte form (0–255) and unit floats or doubles, picks the smaller
 * or larger of two or three floats, and decodes four-byte RGBE values into Color4F.
 */
using System;
using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Base.Math
{
    public static class Colors
    {
        public static float ByteToFloat(byte value)
        {
            return value/255.0f;
        }

        public static double ByteToDouble(byte value)
        {
            return value / 255.0;
        }

        /// <summary>
        /// Values above 1 or below 0 clamp to 255 or 0. Others scale and round: 0.5 gives 127.5,
        /// which Math.Round's default round-to-even turns into 128.
        /// </summary>
        public static byte FloatToByte(float value)
        {
            if (value > 1)
                return 255;
            if (value < 0)
                return 0;
            return (byte) System.Math.Round((value * 255));
        }

        public static byte DoubleToByte(double value)
        {
            if (value > 1)
                return 255;
            if (value < 0)
                return 0;
            return (byte) System.Math.Round(value*255);
        }

        public static float Minimum(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Minimum(float a, float b, float c)
        {
            return Minimum(a,Minimum(b,c));
        }

        public static float Maximum(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Maximum(float a, float b, float c)
        {
            return Maximum(a,Maximum(b,c));
        }

        /// <summary>
        /// A zero exponent byte yields fully transparent black, not a scaled colour.
        /// </summary>
        public static Color4F FromRGBE(byte r, byte g, byte b, byte e)
        {
            if (e == 0)
                return new Color4F(0.0f,0.0f,0.0f,0.0f);
            // Each step of e doubles the scale. For example, e = 137 gives mul = 2, so r = 10
            // becomes (10 + 0.5) * 2 = 21, with alpha set to 1.
            var mul = (float)System.Math.Pow(2, e - 136);
            return new Color4F((r + 0.5f)*mul,(g + 0.5f)*mul,(b + 0.5f)*mul,1.0f);
        }

        private static readonly Pair<float, int>[] FrexpCache = Enumerate.Range(0,255).Select(v => {var k = Helpers.Frexp(v, out var p); return Pair.Make(k,p); }).ToArray();
    }
}
