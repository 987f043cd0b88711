/*
 * Builds Matrix34, Matrix33 and Matrix44 values and checks composition order, inversion, Euler
 * factoring, rotation orders, axis-angle and quaternion rotations, perspective projection, and
 * agreement between the 3×4 and 4×4 products.
 */
using System;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class MatrixTests
    {
        [Fact]
        public void ComposesInvertsFactorsAndProjects()
        {
            var m = Matrix34.RotationZ(MathF.PI / 2) * Matrix34.Translation(10, 0, 0);
            // The left factor applies first: the X axis rotated 90° about Z becomes (0,1,0), and
            // the translation then moves it to (10,1,0).
            Near.Eq(new Float3(10, 1, 0), m.Transform(Float3.XAxis));
            var scaled = Matrix34.Scale(new Float3(2, 3, 4)) * Matrix34.RotationX(0.5f) * m;
            var p = new Float3(1, -2, 3);
            Near.Eq(p, scaled.Invert().Transform(scaled.Transform(p)));
            // FactorXYZ recovers the three angles given to an XYZ rotation.
            Near.Eq(new Float3(.1f, .2f, .3f), Matrix34.FactorXYZ(Matrix34.Rotation(RotationOrderEnum.XYZ, .1f, .2f, .3f)));

            // fovY 90°, aspect 2: near-plane point (2, 1, -1) lands on the (1, 1) corner at depth 0; the far plane is depth 1.
            var proj = Matrix44.PerspectiveFov(MathF.PI / 2, 2, 1, 10);
            Near.Eq(new Float3(1, 1, 0), proj.Transform(new Float4(2, 1, -1, 1)).ProjectHomogeneous());
            // A point on the far plane at z -10 maps to depth 1.
            Near.Eq(new Float3(0, 0, 1), proj.Transform(new Float4(0, 0, -10, 1)).ProjectHomogeneous());
        }

        [Fact]
        public void RotationOrdersMatchAxisProducts()
        {
            float a = .4f, b = -.7f, c = 1.1f;
            Assert.True(Matrix34.Matches(Matrix34.RotationX(a) * Matrix34.RotationY(b) * Matrix34.RotationZ(c), Matrix34.Rotation(RotationOrderEnum.XYZ, a, b, c), 1e-5f));
            // An XYZ rotation equals RotationX·RotationY·RotationZ, so X applies first, while ZYX
            // is the reverse product with the same angle arguments.
            Assert.True(Matrix34.Matches(Matrix34.RotationZ(c) * Matrix34.RotationY(b) * Matrix34.RotationX(a), Matrix34.Rotation(RotationOrderEnum.ZYX, a, b, c), 1e-5f));
            Near.Eq(Float3.YAxis, Matrix33.Rotation(MathF.PI / 2, Float3.ZAxis).Transform(Float3.XAxis));
            float s = MathF.Sin(c / 2);
            // The axis (1,2,2) has length 3, so the quaternion is (sin(c/2)·(1/3, 2/3, 2/3),
            // cos(c/2)), while Rotation takes the axis unnormalized.
            var q = new Float4(s / 3, 2 * s / 3, 2 * s / 3, MathF.Cos(c / 2));
            Assert.True(Matrix34.Matches(Matrix34.Rotation(c, new Float3(1, 2, 2)), Matrix34.FromQuaternion(q), 1e-5f));
        }

        [Fact]
        public void InversesAndFourByFourAgreeWithThreeByFour()
        {
            // Scale(0) has no inverse, and Invert then returns Identity.
            Assert.Equal(Matrix34.Identity, Matrix34.Scale(0).Invert());
            var p = new Float3(1, 2, 3);
            var rigid = Matrix34.RotationY(0.3f) * Matrix34.Translation(4, 5, 6);
            // Untransform undoes a rigid rotation and translation.
            Near.Eq(p, rigid.Untransform(rigid.Transform(p)));

            var m1 = Matrix34.RotationX(0.2f) * Matrix34.Translation(1, 0, 0);
            var m2 = Matrix34.Scale(2) * Matrix34.Translation(0, 3, 0);
            // Multiplying after converting either factor to Matrix44, or mixing both kinds in
            // Multiply, gives the same product as Matrix34 multiplication.
            Near.Eq((m1 * m2).Transform(p), (m1.ToMatrix44() * Matrix44.FromMatrix34(m2)).Transform(p));
            Near.Eq((m1 * m2).Transform(p), Matrix44.Multiply(m1, m2.ToMatrix44()).Transform(p));
        }
    }
}
