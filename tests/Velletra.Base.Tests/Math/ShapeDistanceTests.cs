/*
 * Checks GeometryIntersection.DistanceBetween for boxes, spheres, oriented boxes and their mixed
 * pairs. The distance does not depend on argument order and is negative when the shapes overlap.
 * The file also checks the bounds of transformed shapes, IsExtant for a flattening scale, and
 * OrientedBox helpers.
 */
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class ShapeDistanceTests
    {
        static float D(IGeometricObject a, IGeometricObject b) => GeometryIntersection.DistanceBetween(a, b);
        /// <summary>
        /// Builds a unit cube spanning x to x + 1 along X and 0 to 1 on the other axes.
        /// </summary>
        static AxisAlignedBoundingBox UnitBoxAt(float x) => new AxisAlignedBoundingBox(new Float3(x, 0, 0), new Float3(x + 1, 1, 1));
        static TransformedGeometricObject SphereAt(Matrix34 m) => new TransformedGeometricObject(new Sphere(Float3.Zero, 1)) { Transform = m };

        [Fact]
        public void BoxesSpheresAndTransformedBounds()
        {
            // The boxes span [0,1] and [3,4] on X, leaving a gap of 2. The spheres sit 5 apart
            // with radii 1 and 1, leaving 3.
            Assert.Equal(2f, D(UnitBoxAt(0), UnitBoxAt(3)), 5);
            Assert.Equal(3f, D(new Sphere(Float3.Zero, 1), new Sphere(new Float3(5, 0, 0), 1)), 5);
            Assert.Equal(new AxisAlignedBoundingBox(new Float3(9, -1, -1), new Float3(11, 1, 1)), SphereAt(Matrix34.Translation(10, 0, 0)).GetBounds());
        }

        [Fact]
        public void MixedPairsWorkInBothOrders()
        {
            var box = UnitBoxAt(0);
            var sphere = new Sphere(new Float3(5, .5f, .5f), 1);
            var obb = new OrientedBox(box, Matrix34.Translation(3, 0, 0));
            // The box face at x = 1 and the near sphere surface at x = 4 are 3 apart. The
            // translated box spans [3,4], 2 from the first box, and its face x = 4 touches the
            // sphere, giving 0.
            Assert.Equal(3f, D(box, sphere), 5);
            Assert.Equal(3f, D(sphere, box), 5);
            Assert.Equal(2f, D(box, obb), 5);
            Assert.Equal(2f, D(obb, box), 5);
            Assert.Equal(0f, D(sphere, obb), 5);
            // Boxes over [0,1] and [0.5,1.5] overlap, which gives a negative distance.
            Assert.True(D(box, UnitBoxAt(.5f)) < 0);
        }

        [Fact]
        public void BoundsFollowTransformsAndFlatTransformsAreNotExtant()
        {
            var turned = UnitBoxAt(0).TransformBy(Matrix34.RotationZ(System.MathF.PI / 2));
            // A quarter turn about Z maps (x, y) to (-y, x), so y in [0,1] becomes x in [-1,0] and
            // x in [0,1] becomes y in [0,1].
            Assert.Equal(new AxisAlignedBoundingBox(new Float3(-1, 0, 0), new Float3(0, 1, 1)), turned.GetBounds());
            var moved = SphereAt(Matrix34.Translation(10, 0, 0));
            // TransformBy adds to the existing translation by 10, so the bounds move a further 5
            // in y.
            Assert.Equal(new AxisAlignedBoundingBox(new Float3(9, 4, -1), new Float3(11, 6, 1)), moved.TransformBy(Matrix34.Translation(0, 5, 0)).GetBounds());
            Assert.True(moved.IsExtant());
            // A zero y scale flattens the sphere, so it is not extant.
            Assert.False(SphereAt(Matrix34.Scale(new Float3(1, 0, 1))).IsExtant());

            // Scaling by 2 and then translating by 10 makes the box span x in [10,12] and y, z in
            // [0,2]. The first side is the centre of the z = 0 face, and the X half-extent is 1.
            var obb = new OrientedBox(UnitBoxAt(0), Matrix34.Scale(2) * Matrix34.Translation(10, 0, 0));
            Near.Eq(new Float3(11, 1, 0), obb.GetSides()[0]);
            Assert.Equal(1f, obb.CalculateAxialRadius(Float3.XAxis), 5);
            obb.Normalize();
            Near.Eq(new Float3(11, 1, 1), obb.GetCenter());
        }
    }
}
