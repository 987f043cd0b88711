/*
 * Checks scalar helpers: signed angle differences that take the short way around, non-negative
 * modulo and range wrapping with loop counts, linear and stepped interpolation, Gaussian values,
 * and frexp-style splitting into a mantissa and an exponent.
 */
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class ScalarTests
    {
        [Fact]
        public void AngleModLoopLerpAndGaussian()
        {
            // From 3 to -3 the direct difference is -6. Adding 2π gives the short way across ±π,
            // about 0.2832.
            Assert.Equal(0.2832f, Angle.SmallestAngleBetween(3, -3), 3);
            // The result stays non-negative for a negative operand: -1 mod 5 is 4.
            Assert.Equal(4, Helpers.Mod(-1, 5));
            Assert.Equal(10f, Helpers.Loop(370, 0, 360));
            Assert.Equal(2.5f, Interp.Lerp(0, 10, .25f));
            Assert.Equal(0.25f, Angle.MoveFromTo(0, 1, .25f));
            // The standard normal peak is 1/√(2π), about 0.3989.
            Assert.Equal(0.3989f, Functions.GaussianDistribution(0, 1), 4);
            Assert.Equal(0.0398f, Functions.GaussianDistribution(0, 0, 2), 4);
            // The mantissa has magnitude in [0.5, 1) and the value equals mantissa·2^exponent: 0.3
            // = 0.6·2^-1, -3 = -0.75·2^2 and 2^-29 = 0.5·2^-28.
            Assert.Equal((0.6f, -1), (Helpers.Frexp(0.3f, out int e), e));
            Assert.Equal((-0.75f, 2), (Helpers.Frexp(-3f, out e), e));
            Assert.Equal((0.5f, -28), (Helpers.Frexp(System.MathF.Pow(2, -29), out e), e));
        }

        [Fact]
        public void AnglesTakeTheShortWayAndSurviveNonFiniteInput()
        {
            Assert.Equal(-0.2832f, Angle.SmallestAngleBetween(-3, 3), 3);
            // The short way from 3 to -3 runs upward through π, so a step of 0.1 gives 3.1 rather
            // than 2.9.
            Assert.Equal(3.1f, Angle.MoveFromTo(3, -3, .1f), 4);
            Assert.Equal(System.MathF.PI, Angle.Lerp(3, -3, .5f), 3);
            // Constrain removes whole turns: 1 + 4π becomes 1. A NaN input becomes 0, and an
            // infinite input falls back to the reference angle.
            Assert.Equal(1f, Angle.Constrain(1 + 4 * System.MathF.PI), 4);
            Assert.Equal(0f, Angle.Constrain(float.NaN));
            Assert.Equal(1f, Angle.ConstrainRelativeTo(float.PositiveInfinity, 1f));
            Assert.Equal(1f, Angle.GetAngleWithinPiOf(float.NaN, 1f));
        }

        [Fact]
        public void WrapAndStepRules()
        {
            Assert.Equal(350f, Helpers.Loop(-10, 0, 360));
            // Wrapping -10 below the range once gives 350 and a loop count of -1.
            Assert.Equal((350f, -1), (Helpers.LoopWithLoopCounts(-10, 0, 360, out int loops), loops));
            // The step of 5 would overshoot the target, so the result stops at the target in
            // either direction.
            Assert.Equal(1f, Interp.MoveFromTo(0, 1, 5));
            Assert.Equal(-1f, Interp.MoveFromTo(0, -1, 5));
            // The value comes first and the range second, the opposite of Lerp's argument order.
            Assert.Equal(0.25f, Interp.InvLerp(2.5f, 0, 10));
            // 0.6065 is exp(-0.5), with no 1/√(2π) factor applied.
            Assert.Equal(0.6065f, Functions.GaussianDistributionNonNormalized(1, 1), 4);
        }
    }
}
