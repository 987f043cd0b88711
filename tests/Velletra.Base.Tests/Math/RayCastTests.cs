/*
 * Checks CalcRayIntersection, which reports a hit flag, the distance along the ray and the surface
 * normal for boxes, spheres, planes, triangles and transformed shapes. It also checks that the
 * intersection of two planes comes back as a line. Box is the unit cube from (0,0,0) to (1,1,1).
 */
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class RayCastTests
    {
        static readonly AxisAlignedBoundingBox Box = new AxisAlignedBoundingBox(Float3.Zero, Float3.Ones);
        static Ray R(float x, float y, float z, Float3 dir) => new Ray(new Float3(x, y, z), dir);
        /// <summary>
        /// Discards the distance and normal. The default maximum distance of 100 is far beyond
        /// every shape here.
        /// </summary>
        static bool Hit(IRayIntersection s, Ray r, float max = 100) => s.CalcRayIntersection(r, max, out _, out _);

        /// <summary>
        /// Requires a hit within 100, the distance to four decimals and the normal within the Near
        /// tolerance.
        /// </summary>
        static void HitAt(IRayIntersection s, Ray r, float d, Float3 n)
        {
            Assert.True(s.CalcRayIntersection(r, 100, out float dist, out Float3 normal));
            Assert.Equal(d, dist, 4);
            Near.Eq(n, normal);
        }

        [Fact]
        public void BoxMovedBoxAndPlanePairAreHit()
        {
            // From x = -1 along +X the ray meets the face x = 0 after 1 unit, and the normal
            // points back toward the ray.
            HitAt(Box, R(-1, .5f, .5f, Float3.XAxis), 1, Float3.NegXAxis);
            // The translation moves the near face to x = 5, so a ray from the origin reports a
            // world distance of 5.
            HitAt(new OrientedBox(Box, Matrix34.Translation(5, 0, 0)), R(0, .5f, .5f, Float3.XAxis), 5, Float3.NegXAxis);
            // The plane y = 2 and the plane x = 3 meet in the line through (3, 2, 0) along Z. Only
            // the magnitude of Direction.Z is checked, because the sign is not fixed here.
            Ray line = Plane.PlanePlaneIntersection(Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 2, 0)), new AxialPlaneYZ { X = 3 });
            Near.Eq(new Float3(3, 2, 0), line.Start);
            Assert.Equal(1f, System.Math.Abs(line.Direction.Z), 5);
            // Two parallel planes give null rather than a line.
            Assert.Null(Plane.PlanePlaneIntersection(new AxialPlaneXZ { Y = 1 }, Plane.FromNormalAndPoint(Float3.YAxis, Float3.Zero)));
        }

        [Fact]
        public void SphereWhollyBehindTheRayIsNoHit()
        {
            // A sphere centred at z = -5 lies behind a +Z ray. The next sphere at z = 5 with
            // radius 1 is hit at 4, and one offset by 3 in x misses.
            Assert.False(Hit(new Sphere(new Float3(0, 0, -5), 1), R(0, 0, 0, Float3.ZAxis)));
            HitAt(new Sphere(new Float3(0, 0, 5), 1), R(0, 0, 0, Float3.ZAxis), 4, Float3.NegZAxis);
            Assert.False(Hit(new Sphere(new Float3(3, 0, 5), 1), R(0, 0, 0, Float3.ZAxis)));
        }

        [Fact]
        public void ShapesRejectStartInsideBehindParallelAndBeyondMax()
        {
            // A ray starting inside the box, or inside the sphere on the next line, reports no
            // hit.
            Assert.False(Hit(Box, R(.5f, .5f, .5f, Float3.XAxis)));
            Assert.False(Hit(new Sphere(Float3.Zero, 1), R(0, 0, 0, Float3.XAxis)));
            Assert.False(Hit(Box, R(-1, .5f, .5f, Float3.NegXAxis)));
            // The hit at distance 1 lies beyond the 0.5 limit.
            Assert.False(Hit(Box, R(-1, .5f, .5f, Float3.XAxis), .5f));

            var plane = Plane.FromNormalAndPoint(Float3.YAxis, new Float3(0, 2, 0));
            // A Plane returns its own normal +Y whether the ray comes from above (distance 3) or
            // from below (distance 2).
            HitAt(plane, R(0, 5, 0, Float3.NegYAxis), 3, Float3.YAxis);
            HitAt(plane, R(0, 0, 0, Float3.YAxis), 2, Float3.YAxis);
            Assert.False(Hit(plane, R(0, 5, 0, Float3.YAxis)));
            Assert.False(Hit(plane, R(0, 0, 0, Float3.XAxis)));

            var axial = new AxialPlaneXZ { Y = 2 };
            // Unlike Plane, the axial plane returns a normal facing the incoming ray, -Y for a ray
            // rising from below.
            HitAt(axial, R(0, 0, 0, Float3.YAxis), 2, Float3.NegYAxis);
            Assert.False(Hit(axial, R(0, 5, 0, Float3.YAxis)));

            // The triangle lies in y = 2 with its hypotenuse on x + z = 2. The point (0, 0) is
            // inside it, and (2.5, 2.5) sums to 5 and falls outside.
            var tri = new Triangle(new Float3(-1, 2, -1), new Float3(3, 2, -1), new Float3(-1, 2, 3));
            HitAt(tri, R(0, 0, 0, Float3.YAxis), 2, Float3.NegYAxis);
            Assert.False(Hit(tri, R(0, 5, 0, Float3.YAxis)));
            Assert.False(Hit(tri, R(2.5f, 0, 2.5f, Float3.YAxis)));
        }

        [Fact]
        public void TransformedShapesGiveWorldDistanceAndNormal()
        {
            // Scaling by 2 and then translating by 10 gives a sphere of radius 2 centred at x =
            // 10. The ray therefore hits at x = 8, and a limit of 7 excludes that hit.
            var sphere = new TransformedGeometricObject(new Sphere(Float3.Zero, 1)) { Transform = Matrix34.Scale(2) * Matrix34.Translation(10, 0, 0) };
            HitAt(sphere, R(0, 0, 0, Float3.XAxis), 8, Float3.NegXAxis);
            Assert.False(Hit(sphere, R(0, 0, 0, Float3.XAxis), 7));
            // Stretched along z and turned about Y, the box spans x in [0, 2] and z in [-1, 0].
            var box = new OrientedBox(Box, Matrix34.Scale(new Float3(1, 1, 2)) * Matrix34.RotationY(System.MathF.PI / 2));
            // The ray at x = 1 starting from z = 5 reaches the face z = 0 after 5 units. The +Z
            // normal shows the local normal is rotated back into world space.
            HitAt(box, R(1, .5f, 5, Float3.NegZAxis), 5, Float3.ZAxis);
        }
    }
}
