/*
 * Holds the shared mesh builders and temp-file helper for the Graphics tests, and tests that
 * build, edit, sample and clone a mesh. Tri gives a right triangle in the z = 0 plane, optionally
 * with one normal repeated, and Box the default generated box. The clone test covers all four
 * skinning list layouts, since each stores indices and weights differently.
 */
using System;
using System.IO;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    /// <summary>Shared mesh builders and a self-deleting temp file for the Graphics tests.</summary>
    static class G
    {
        public static Mesh Tri(Float3? normal = null)
        {
            var m = new Mesh();
            // The vertex and face lists must exist before anything is added.
            m.CreateVertexList(); m.CreateFacesList();
            m.AddVertices(new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0) });
            m.AddTriangle(0, 1, 2);
            if (normal != null) { m.CreateNormalList(); m.AddNormals(Enumerable.Repeat(normal.Value, 3)); }
            return m;
        }

        public static Mesh Box() => ProceduralMeshCreator.GenerateBox(null);

        /// <summary>
        /// An unnormalised normal from the face's winding: edge x→y crossed with edge x→z.
        /// </summary>
        public static Float3 FaceNormal(Mesh m, int f) =>
            Float3.Cross(m.Vertices[m.Faces[f].y] - m.Vertices[m.Faces[f].x], m.Vertices[m.Faces[f].z] - m.Vertices[m.Faces[f].x]);
    }

    sealed class TempFile : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file at once; Dispose deletes it.
        /// </summary>
        public readonly string Path = System.IO.Path.GetTempFileName();
        public TempFile(string text = null) { if (text != null) File.WriteAllText(Path, text); }
        public void Dispose() => File.Delete(Path);
    }

    public class MeshTests
    {
        [Fact]
        public void BuildsEditsAndSamplesATriangle()
        {
            var m = G.Tri();
            Assert.Equal((3, 1), (m.Vertices.Count, m.Faces.Count));
            // Legs of 1 and 1 give area 0.5.
            Assert.Equal(0.5f, m.SurfaceArea, 5);
            Assert.Equal((new Float3(0, 0, 0), new Float3(1, 1, 0)), (m.BoundingBox.min, m.BoundingBox.max));
            Float3 p = m.SampleRandomly();
            // A sample must lie inside the triangle: x, y ≥ 0 and x + y ≤ 1, with slack for
            // rounding.
            Assert.True(p.X >= 0 && p.Y >= 0 && p.X + p.Y <= 1.0001f && p.Z == 0);

            m.AddVertex(new Float3(1, 1, 0));
            m.AddQuadrangle(new Int4 { x = 0, y = 1, z = 3, w = 2 });
            // The quad 0, 1, 3, 2 becomes two triangles; its second, 0, 3, 2, is face 2 after the
            // original face and the quad's first half.
            Assert.Equal(new Int3(0, 3, 2), m.Faces[2]);
            m.ExpandAuxiliaryCapacity(8);
            Assert.Equal(0, m.AuxCount); // a capacity, not a field count
            m.CreateColorList(); m.EnforceArrayLengthMatching();
            // Matching lengths pads the new empty color list to all 4 vertices with white.
            Assert.Equal(Enumerable.Repeat(Color4.White, 4), m.Colors);
            m.Transform(Matrix34.Translation(0, 0, 2));
            Assert.Equal((new Float3(0, 0, 2), new Float3(1, 1, 2)), (m.BoundingBox.min, m.BoundingBox.max));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void CloneKeepsEverySkinningLayout(int layout) // 8/16-bit indices x byte/float weights
        {
            var m = G.Tri();
            if (layout == 0) m.CreateTransformIndexList8(3); else if (layout == 1) m.CreateTransformIndexList8F(3);
            else if (layout == 2) m.CreateTransformIndexList16(3); else m.CreateTransformIndexList16F(3);
            for (int i = 0; i < 3; i++)
                if (layout < 2) m.AddTransformIndex(new Byte4((byte)i, 7, 255, 255), new Float4(.25f, .75f, 0, 0));
                else m.AddTransformIndex(new Short4((short)i, 7, 32767, 32767), new Float4(.25f, .75f, 0, 0));
            // The four skinning lists are compared even for layouts that do not use them.
            var c = (Mesh)m.Clone();
            Assert.Equal(m.TransformIndices8, c.TransformIndices8);
            Assert.Equal(m.TransformIndices16, c.TransformIndices16);
            Assert.Equal(m.TransformWeights, c.TransformWeights);
            Assert.Equal(m.TransformWeightsF, c.TransformWeightsF);
        }
    }
}
