/*
 * Rebuilds normals, tangents and adjacency with MeshOperator and ConnectivityMesh on small meshes
 * and compares them with known results. The tests rebuild procedural normals, give list and strip
 * faces the same face normal, collapse a box and split it again into facets, undo winding flips,
 * build tangents from UVs and number adjacent faces across list and strip faces. Each test builds
 * its own mesh, so no state is shared between them.
 */
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class NormalsTests
    {
        [Fact]
        public void BuildNormalsGivesBackTheProceduralNormals()
        {
            foreach (var m in new[] { G.Box(), ProceduralMeshCreator.GeneratePlane(null), ProceduralMeshCreator.GenerateSphere(null) })
            {
                // Copies the generated normals before BuildNormals overwrites m.Normals in place.
                var expected = m.Normals.ToArray();
                Assert.True(MeshOperator.BuildNormals(m, false));
                for (int i = 0; i < expected.Length; i++)
                    if (System.Math.Abs(m.Vertices[i].Y) < 0.999f) // the sphere's poles sit on zero-area triangles
                        Assert.True(Float3.Dot(expected[i], m.Normals[i]) > 0.97f, $"{i}");
            }
        }

        [Fact]
        public void ListFaceAndStripFaceGetTheSameNormal()
        {
            var m = G.Tri();
            m.CreateFacesStripList(new List<int> { 0, 1, 2 });
            Assert.Equal(new[] { Float3.ZAxis, Float3.ZAxis }, ConnectivityMesh.GenerateFaceNormals(m, false, false).faceNormals);
        }

        [Fact]
        public void CollapsesAndRefacetsTheBox()
        {
            // Collapsing merges the box's 24 vertices (4 per side × 6 sides) into its 8 distinct
            // corners and keeps all 12 triangles.
            var m = MeshOperator.CollapseFacetedVertices(G.Box());
            Assert.Equal((8, 12), (m.Vertices.Count, m.Faces.Count));
            Assert.True(MeshOperator.BuildFacetedNormals(m, 0.5f, false));
            // Splitting into facets copies each corner once per side it touches: 8 corners × 3
            // sides = 24 vertices.
            Assert.Equal(24, m.Vertices.Count);
            for (int i = 0; i < 24; i++)
                Assert.Equal(1f, Float3.Dot(m.Normals[i], m.Vertices[i]) * 2, 4);
        }

        [Fact]
        public void FlipsAndRepairsWinding()
        {
            var m = G.Box();
            var orig = m.Normals.ToArray();
            MeshOperator.FlipNormals(m);
            // FlipNormals leaves the vertex normals disagreeing with the face winding, and making
            // them consistent must bring back the original normals.
            MeshOperator.MakeFaceNormalsAndVertexNormalsConsistent(m, false);
            Assert.Equal(orig, m.Normals);
            MeshOperator.FlipAllFaces(m);
            // FlipAllFaces reverses only the winding, so normals rebuilt from the winding come out
            // as the negated originals.
            MeshOperator.FixFaceWindingNormals(m, false);
            Assert.Equal(orig.Select(n => -n), m.Normals);
            // Flipping winding and normals together restores both, so face 0 winds toward +Z
            // again.
            MeshOperator.FlipAllFacesAndNormals(m);
            Assert.Equal(orig, m.Normals);
            Assert.True(G.FaceNormal(m, 0).Z > 0);
        }

        [Fact]
        public void TangentsFollowUVsAndVertexWithoutFacesGetsNoNaN()
        {
            var m = G.Tri();
            // Vertex 3 belongs to no face, so it gets no tangent from any triangle; it must end up
            // as zero, not NaN.
            m.AddVertex(new Float3(5, 5, 5));
            // U changes only from the first UV to the second, so the tangent of vertex 0 follows
            // that edge, which the check below expects along ±X.
            m.CreateTextureCoordinateList(); m.AddTextureCoordinates(new[] { new Float2(0, 0), new Float2(1, 0), new Float2(0, 1), new Float2(0, 0) });
            Assert.True(MeshOperator.BuildTangentsFromUVs(m));
            Assert.Equal(1f, System.Math.Abs(m.Tangents[0].X), 5);
            Assert.Equal(Float3.Origin, m.Tangents[3]);
        }

        [Fact]
        public void FaceFaceAdjacencyNumbersStripFacesAfterListFaces()
        {
            var m = G.Tri();
            m.AddVertices(new[] { new Float3(1, 1, 0), new Float3(2, 1, 0) });
            m.CreateFacesStripList(new List<int> { 2, 1, 3, 4 }); // faces 1 = (2,1,3), 2 = (1,4,3)
            var ffa = ConnectivityMesh.GenerateFaceFaceAdjacency(m, ConnectivityMesh.GenerateVertexFaceAdjacency(m));
            // Each Int3 holds the neighbouring face across each edge, or -1 for a boundary edge.
            // List faces are numbered first, so face 1 borders face 0 and face 2, and face 2
            // borders only face 1.
            Assert.Equal(new[] { new Int3(-1, 1, -1), new Int3(0, 2, -1), new Int3(-1, -1, 1) }, ffa.FaceAdjacency.Select(a => a.Faces));
        }
    }
}
