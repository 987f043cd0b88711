/*
 * Checks MeshOptimizer welding and the PointLocator grid behind it. Welding depends on which
 * attributes are compared, faces that collapse are dropped, and tangents with orientation survive.
 */
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class MeshOptimizerTests
    {
        [Fact]
        public void WeldsBoxCornersOnlyWhenNormalsAndUVsAreIgnored()
        {
            var welded = MeshOptimizer.Optimize(G.Box(), 0.001, VertexComparisonOptions.IgnoreNormalsAndTexCoords);
            // The box's 24 vertices share 8 corners; only when normals and UVs are ignored do they
            // weld.
            Assert.Equal((8, 12), (welded.Vertices.Count, welded.Faces.Count));
            Assert.Equal(24, MeshOptimizer.Optimize(G.Box(), 0.001, VertexComparisonOptions.CompareAll).Vertices.Count);
        }

        [Fact]
        public void DropsFacesThatCollapse()
        {
            var m = G.Tri();
            m.AddVertex(new Float3(1, 0, 0));
            // Vertex 3 duplicates vertex 1, so after welding the second face has two equal indices
            // and is removed, leaving 3 vertices and 1 face.
            m.AddTriangle(0, 1, 3);
            var o = MeshOptimizer.Optimize(m, 0.01, VertexComparisonOptions.CompareAll);
            Assert.Equal((3, 1), (o.Vertices.Count, o.Faces.Count));
        }

        [Fact]
        public void KeepsOrientedTangents()
        {
            var box = G.Box();
            box.CreateTangentWithOrientationList();
            box.AddTangentsWithOrientation(Enumerable.Repeat(new Float4(1, 0, 0, -1), 24));
            var o = MeshOptimizer.Optimize(box, 0.001, VertexComparisonOptions.CompareAll);
            // The w of -1 must be kept on every vertex.
            Assert.Equal(Enumerable.Repeat(new Float4(1, 0, 0, -1), 24), o.TangentsWithOrientation);
        }

        [Fact]
        public void YMinBinsCoverTheWholeFirstRow()
        {
            var pl = new PointLocator(100, Float3.Origin, new Float3(1, 1, 1)); // 5 bins per axis
            Assert.Equal(125, pl.Bins.Count);
            // The checked indices fit an x + 5y + 25z layout: 3 and 29 have y = 0, while 5 has y =
            // 1.
            Assert.True(pl.IsYMinBin(3) && pl.IsYMinBin(29));
            Assert.False(pl.IsYMinBin(5));
        }
    }
}
