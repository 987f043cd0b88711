/*
 * Gaussian density functions in one and two dimensions with rho as the standard deviation, plus
 * non-normalized forms that peak at exactly 1 when x and y are 0.
 */
using System;

namespace Velletra.Base.Math
{
    public static class Functions
    {
        public static float GaussianDistribution(float x, float rho)
        {
            // At x = 0 and rho = 1 this gives 1/√(2π) ≈ 0.399; rho = 0 divides by zero.
            return 1f / (float)(System.Math.Sqrt(2.0 * System.Math.PI * rho * rho)) * (float)System.Math.Exp(-(x * x) / (2f * rho * rho));
        }
        public static float GaussianDistribution(float x, float y, float rho)
        {
            return 1f / (float)(2.0 * System.Math.PI * rho * rho) * (float)System.Math.Exp(-(x * x + y * y) / (2f * rho * rho));
        }

        public static float GaussianDistributionNonNormalized(float x, float rho)
        {
            return (float)System.Math.Exp(-(x * x) / (2f * rho * rho));
        }

        public static float GaussianDistributionNonNormalized(float x, float y, float rho)
        {
            return (float)System.Math.Exp(-(x * x + y * y) / (2f * rho * rho));
        }
    }
}
