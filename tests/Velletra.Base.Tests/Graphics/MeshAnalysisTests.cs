/*
 * Tests plane detection and reflection on the default box, which spans -0.5..0.5. A plane at y = 2
 * found from a generated plane mesh is used to mirror the box, checking bounds, face orientation,
 * gap and triangle areas.
 */
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class MeshAnalysisTests
    {
        [Fact]
        public void FindsPlaneAndReflectsBoxAcrossIt()
        {
            var plane = ProceduralMeshCreator.GeneratePlane(new ProceduralPlaneData { UAxis = Float3.ZAxis, VAxis = Float3.XAxis, Center = new Float3(0, 2, 0) });
            Plane p = MeshOperator.SearchMeshForCommonPlane(plane);
            Assert.True(Float3.Matches(Float3.YAxis, p.Normal, 1e-5f));
            // The normal is +Y and the distance -2, so points at y = 2 satisfy n·p + d = 0.
            Assert.Equal(-2f, p.Distance, 4);

            var r = MeshOperator.GetReflection(G.Box(), p);
            // Mirroring -0.5..0.5 across y = 2 gives 3.5..4.5.
            Assert.All(r.Vertices, v => Assert.True(v.Y > 3.4999f && v.Y < 4.5001f));
            Assert.Equal(3.5f, r.BoundingBox.min.Y, 4);
            Assert.Equal(4.5f, r.BoundingBox.max.Y, 4);
            // All 12 faces still face outward, so reflecting must also reverse the winding.
            Assert.Equal(12, MeshOperator.GetCountOfFacesFacingAwayFromCenter(r, false));
            // The box top at 0.5 and the mirror's bottom at 3.5 are 3 apart.
            Assert.Equal(3f, MeshOperator.GetDistanceBetweenClosestSurfacePoints(G.Box(), r), 4);
            var stats = MeshOperator.CalculateTriangleAreaStatistics(G.Box());
            // Each unit face splits into two triangles of area 0.5.
            Assert.Equal((12, 0.5), (stats.Count, stats.Mean));
            stats = MeshOperator.CalculateTriangleAreaStatistics(MeshOperator.ConvertToTriangleStrips(G.Box()));
            Assert.Equal((12, 0.5), (stats.Count, stats.Mean));
        }

        [Fact]
        public void ReflectionMovesTheBounds()
        {
            var r = MeshOperator.GetReflection(G.Tri(), Plane.FromNormalAndPoint(Float3.XAxis, new Float3(2, 0, 0)));
            // The triangle's x range 0..1 mirrored across x = 2 becomes 3..4.
            Assert.Equal((3f, 4f), (r.BoundingBox.min.X, r.BoundingBox.max.X));
        }

        [Fact]
        public void CountsFacesFacingAwayFromCenter()
        {
            var box = G.Box();
            Assert.Equal(12, MeshOperator.GetCountOfFacesFacingAwayFromCenter(box, false));
            MeshOperator.FlipAllFaces(box);
            Assert.Equal(0, MeshOperator.GetCountOfFacesFacingAwayFromCenter(box, false));
        }
    }
}
