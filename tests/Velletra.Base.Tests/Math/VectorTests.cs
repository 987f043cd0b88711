/*
 * Defines the tolerant assertions used across the math tests. The tests cover cross product,
 * parsing of text with flexible separators, magnitude, integer addition and reflection, with and
 * without damping.
 */
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    /// <summary>Tolerant comparisons shared by the Math tests.</summary>
    internal static class Near
    {
        public static void Eq(Float3 e, Float3 a) => Assert.True(a.Matches(e, 1e-4f), $"expected {e}, got {a}");
        /// <summary>
        /// A squared distance under 1e-8 means a distance under 1e-4, the same tolerance as the
        /// Float3 check.
        /// </summary>
        public static void Eq(Float2 e, Float2 a) => Assert.True(Float2.Distance2(e, a) < 1e-8f, $"expected {e.x}, {e.y}, got {a.x}, {a.y}");
        public static void Eq(Color4F e, Color4F a) => Assert.True(Color4F.Matches(e, a, 1e-3f), $"expected {e}, got {a}");
    }

    public class VectorTests
    {
        [Fact]
        public void CrossParseMagnitudeAndIntegerSum()
        {
            Assert.Equal(new Float3(0, 0, 1), Float3.Cross(Float3.XAxis, Float3.YAxis));
            Assert.Equal(new Float3(1, 2, 3), Float3.Parse("(1, 2, 3)"));
            Assert.Equal(5f, new Float2(3, 4).Magnitude());
            Assert.Equal(new Int2(4, 6), new Int2(1, 2) + new Int2(3, 4));
        }

        [Fact]
        public void ParseTakesAnySeparatorsAndRejectsBadInput()
        {
            // Parentheses, commas, spaces and tabs are all accepted as separators. Too few parts,
            // a non-number or blank text gives null.
            Assert.Equal(new Float3(1, 2, 3), Float3.Parse("1 2\t3"));
            Assert.Null(Float3.Parse("1, 2"));
            Assert.Null(Float3.Parse("1, x, 3"));
            Assert.Null(Float3.Parse("  "));
            // Three numbers followed by text give w = 1, and an explicit w = 0 is kept.
            Assert.Equal(new Float4(1, 2, 3, 1), Float4.Parse("1 2 3 abc"));
            Assert.Equal(new Float4(1, 2, 3, 0), Float4.Parse("(1, 2, 3, 0)"));
            Assert.Null(Float4.Parse("1 2"));
        }

        [Fact]
        public void ReflectUsesTheDotProduct()
        {
            // n is the unit vector at 45°. Reflecting +X gives (1,0,0) - 2·0.7071·(0.7071, 0.7071,
            // 0) = (0, -1, 0).
            var n = new Float3(0.70710678f, 0.70710678f, 0);
            Near.Eq(new Float3(0, -1, 0), Float3.Reflect(Float3.XAxis, n));
            // The +X input splits into a normal part (0.5, 0.5) and a tangential part (0.5, -0.5).
            // Reversing the normal part and scaling it by 0.5 gives (-0.25, -0.25), and adding the
            // tangential part unchanged gives (0.25, -0.75).
            Near.Eq(new Float3(0.25f, -0.75f, 0), Float3.ReflectWithDamping(Float3.XAxis, n, 0.5f, 1f));
            // The angle between identical vectors must come out exactly 0.
            Assert.Equal(0f, Float3.AbsoluteAngleBetween(new Float3(2, 3, 6), new Float3(2, 3, 6)));
        }
    }
}
