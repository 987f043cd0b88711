/*
 * Inserts tagged triangles into BSP2D, finds them by sampling a point or by overlap with another
 * triangle, removes some, and checks Triangle2D overlap and RegionBox set rules. Row builds ten
 * unit right triangles side by side along X, tagged t0 to t9, and each test starts from a fresh
 * copy.
 */
using System.Linq;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class BSP2DTests
    {
        /// <summary>
        /// A right triangle with legs of length size along +X and +Y from (x0, y0); its hypotenuse
        /// is x + y = x0 + y0 + size.
        /// </summary>
        static Triangle2D Tri(float x0, float y0, float size) => new Triangle2D(new Float2(x0, y0), new Float2(x0 + size, y0), new Float2(x0, y0 + size));
        /// <summary>
        /// A triangle of no width: three points on the vertical line at x, from y 0 to 1.
        /// </summary>
        static Triangle2D Seg(float x) => new Triangle2D(new Float2(x, 0), new Float2(x, .5f), new Float2(x, 1));

        static (BSP2D<Triangle2D, string>, Triangle2D[], string[]) Row()
        {
            var bsp = new BSP2D<Triangle2D, string>();
            var tris = Enumerable.Range(0, 10).Select(i => Tri(i, 0, 1)).ToArray();
            var tags = Enumerable.Range(0, 10).Select(i => "t" + i).ToArray();
            for (int i = 0; i < 10; i++)
                bsp.Insert(tris[i], tags[i]);
            return (bsp, tris, tags);
        }

        [Fact]
        public void SamplesAndIntersectsTaggedTriangles()
        {
            var (bsp, _, _) = Row();
            // In t3, (3.2, 0.2) gives 0.2 + 0.2 < 1, so it lies inside.
            Assert.True(bsp.Sample(new Float2(3.2f, .2f), out Triangle2D hit, out string tag));
            Assert.Equal(("t3", 3f), (tag, hit.A.x));
            // The small triangle from (7.1, 0.1) with size 0.2 lies entirely inside t7.
            Assert.Equal("t7", bsp.IntersectAny(Tri(7.1f, .1f, .2f)));
            // A right triangle's circumcenter is the midpoint of its hypotenuse: (2,0)–(0,2) gives
            // (1,1).
            Near.Eq(new Float2(1, 1), Tri(0, 0, 2).CalculateCircumCenter());

            // Shapes of no width, some lying on split lines, are kept, found and removed.
            var segs = Enumerable.Range(0, 11).Select(x => "s" + x).ToArray();
            for (int x = 0; x <= 10; x++)
                bsp.Insert(Seg(x), segs[x]);
            for (int x = 0; x <= 10; x++)
                Assert.Contains(segs[x], bsp.IntersectAll(Seg(x)));
            for (int x = 0; x <= 10; x++)
                bsp.Remove(Seg(x), segs[x]);
            Assert.DoesNotContain(bsp.IntersectAll(Tri(0, 0, 10)), t => t.StartsWith("s"));
            var points = new BSP2D<Triangle2D, string>();
            for (int i = 0; i < 7; i++)
                points.Insert(Tri(5, 5, 0), "p");
            Assert.Equal(7, points.IntersectAll(Tri(5, 5, 0)).Count());
        }

        [Fact]
        public void MissesRemovalAndEmptyTree()
        {
            var (bsp, tris, tags) = Row();
            // (3.8, 0.8) lies beyond t3's hypotenuse (0.8 + 0.8 > 1) and left of t4 at x 4, so
            // nothing is hit and the tag comes back null.
            Assert.False(bsp.Sample(new Float2(3.8f, .8f), out _, out string tag));
            Assert.Null(tag);
            Assert.Null(bsp.IntersectAny(Tri(20, 20, 1)));
            // The triangle from (1.8, 0.1) reaches x 2.1, so it overlaps t1 and t2; Distinct is
            // needed because a tag may be reported more than once.
            Assert.Equal(new[] { "t1", "t2" }, bsp.IntersectAll(Tri(1.8f, .1f, .3f)).Distinct().OrderBy(t => t));

            bsp.Remove(tris[3], tags[3]);
            // After t3 is removed, its point finds nothing, while t4 is still found.
            Assert.False(bsp.Sample(new Float2(3.2f, .2f), out _, out _));
            Assert.True(bsp.Sample(new Float2(4.2f, .2f), out _, out tag));
            Assert.Equal("t4", tag);

            var empty = new BSP2D<Triangle2D, string>();
            Assert.False(empty.Sample(Float2.Zero, out _, out _));
            Assert.Null(empty.IntersectAny(Tri(0, 0, 1)));
            Assert.Empty(empty.IntersectAll(Tri(0, 0, 1)));
        }

        [Fact]
        public void TriangleOverlapAndRegionSetRules()
        {
            var t = Tri(0, 0, 2);
            // (1,1) lies on the hypotenuse x + y = 2 and counts as inside; (1.1, 1) lies just past
            // it.
            Assert.True(t.Intersects(new Float2(1, 1)));
            Assert.False(t.Intersects(new Float2(1.1f, 1)));
            // Tri(1,1,1) touches t only at the point (1,1), and that counts as overlap.
            Assert.True(t.Intersects(Tri(1, 1, 1)));
            Assert.False(t.Intersects(Tri(1.1f, 1.1f, 1)));

            var set = new RegionBoxSet();
            Assert.True(set.Empty);
            set.Insert(new RegionBox(0, 0, 1, 1));
            set.Insert(new RegionBox(5, 5, 6, 6));
            Assert.True(set.ContainsPoint(new Float2(5.5f, 5.5f)));
            Assert.False(set.ContainsPoint(new Float2(3, 3)));
            set.Remove(new RegionBox(5, 5, 6, 6));
            Assert.False(set.ContainsPoint(new Float2(5.5f, 5.5f)));

            var box = new RegionBox(0, 0, 4, 2);
            // Expanding by a default RegionBox leaves the box as it was.
            box.ExpandToInclude(new RegionBox());
            Assert.True(box.Matches(new RegionBox(0, 0, 4, 2)));
            Assert.Equal(4, box.GetCorners().Length);
            Near.Eq(new Float3(4, .5f, 2), box.GetTransformFromUnitBox().Transform(new Float3(.5f, .5f, .5f)));
            // Corner (4,2) with full size (4,2) rebuilds the box from (0,0) to (4,2), so the given
            // corner is the far one.
            Assert.True(RegionBox.FromBRAndFullSize(new Float2(4, 2), new Float2(4, 2)).Matches(box));
        }
    }
}
