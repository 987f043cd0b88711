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
            m.CreateVertexList();
            m.AddVertices(new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0) });
            m.CreateFacesList();
            m.AddTriangle(0, 1, 2);
            if (normal != null) { m.CreateNormalList(); m.AddNormals(Enumerable.Repeat(normal.Value, 3)); }
            return m;
        }

        public static Mesh Box() => ProceduralMeshCreator.GenerateBox(null);

        public static Float3 FaceNormal(Mesh m, int f) =>
            Float3.Cross(m.Vertices[m.Faces[f].y] - m.Vertices[m.Faces[f].x], m.Vertices[m.Faces[f].z] - m.Vertices[m.Faces[f].x]);
    }

    sealed class TempFile : IDisposable
    {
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
            Assert.Equal(0.5f, m.SurfaceArea, 5);
            Assert.Equal((new Float3(0, 0, 0), new Float3(1, 1, 0)), (m.BoundingBox.min, m.BoundingBox.max));
            Float3 p = m.SampleRandomly();
            Assert.True(p.X >= 0 && p.Y >= 0 && p.X + p.Y <= 1.0001f && p.Z == 0);

            m.AddVertex(new Float3(1, 1, 0));
            m.AddQuadrangle(new Int4 { x = 0, y = 1, z = 3, w = 2 });
            Assert.Equal(new Int3(0, 3, 2), m.Faces[2]);
            m.CreateColorList();
            m.EnforceArrayLengthMatching();
            Assert.Equal(Enumerable.Repeat(Color4.White, 4), m.Colors);
            m.Transform(Matrix34.Translation(0, 0, 2));
            Assert.Equal((new Float3(0, 0, 2), new Float3(1, 1, 2)), (m.BoundingBox.min, m.BoundingBox.max));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void CloneKeepsEverySkinningLayout(bool wide, bool floatWeights)
        {
            var m = G.Tri();
            var w = new Float4(0.25f, 0.75f, 0, 0);
            if (wide)
            {
                if (floatWeights) m.CreateTransformIndexList16F(3); else m.CreateTransformIndexList16(3);
                for (short i = 0; i < 3; i++) m.AddTransformIndex(new Short4(i, 7, 32767, 32767), w);
            }
            else
            {
                if (floatWeights) m.CreateTransformIndexList8F(3); else m.CreateTransformIndexList8(3);
                for (byte i = 0; i < 3; i++) m.AddTransformIndex(new Byte4(i, 7, 255, 255), w);
            }
            var c = (Mesh)m.Clone();
            Assert.Equal(m.TransformIndices8, c.TransformIndices8);
            Assert.Equal(m.TransformIndices16, c.TransformIndices16);
            Assert.Equal(m.TransformWeights, c.TransformWeights);
            Assert.Equal(m.TransformWeightsF, c.TransformWeightsF);
        }
    }
}
