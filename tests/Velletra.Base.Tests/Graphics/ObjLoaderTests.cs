/*
 * Writes OBJ and MTL text to temporary files, reads it with ObjLoader and checks component names,
 * vertex data and materials. Materials are read first so the OBJ reader can look up usemtl names
 * in them. Quad is also reused by the writer tests.
 */
using System.Collections.Generic;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class ObjLoaderTests
    {
        /// <summary>
        /// The single "f" line with four corners becomes two triangles, and all four corners point
        /// at the one "vn" line.
        /// </summary>
        internal const string Quad = "# quad\no quad\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nvn 0 0 1\nusemtl red\nf 1/1/1 2/2/1 3/3/1 4/4/1\n";

        [Fact]
        public void ReadsMaterialAndQuad()
        {
            using var mtl = new TempFile("# lib\nnewmtl red\nKd 1 0 0\nd 0.5\nnewmtl glass\nTr 0.25\n");
            using var obj = new TempFile(Quad);
            var mats = ObjLoader.ReadMaterialsMTL(mtl.Path);
            var model = ObjLoader.ReadMeshOBJ(obj.Path, mats);
            var c = Assert.Single(model.Components);
            Assert.Equal("quad", c.Name);
            Assert.Equal((4, 2), (c.Mesh.Vertices.Count, c.Mesh.Faces.Count));
            Assert.Equal(new Float2(1, 1), c.Mesh.TextureCoordinates[2]);
            Assert.Equal(Float3.ZAxis, c.Mesh.Normals[3]);
            Assert.Equal("red", c.Material.Name);
            // Kd gives the RGB values and d the alpha, so "red" becomes (1, 0, 0, 0.5).
            Assert.Equal(new Color4F(1, 0, 0, 0.5f), c.Material.Diffuse);
            // Tr gives transparency, which is stored as alpha 1 − 0.25 = 0.75.
            Assert.Equal(0.75f, mats["glass"].Diffuse.A);

            // usemtl comes before the vertices and g comes after them, yet the face takes its name
            // from g and its material from the earlier usemtl.
            using var grouped = new TempFile("usemtl red\nv 0 0 0\nv 1 0 0\nv 0 1 0\ng tri\nf 1 2 3\n");
            c = Assert.Single(ObjLoader.ReadMeshOBJ(grouped.Path, mats).Components);
            Assert.Equal(("tri", "red"), (c.Name, c.Material.Name));
        }

        [Fact]
        public void BareVerticesGiveAPointCloud()
        {
            using var cloud = new TempFile("v 0 0 0\nv 1 2 3\n");
            var c = Assert.Single(ObjLoader.ReadMeshOBJ(cloud.Path, new Dictionary<string, MaterialInfo>()).Components);
            // With only v lines, one component named "PointCloud" holds the vertices and has no
            // faces.
            Assert.Equal(("PointCloud", 2, false), (c.Name, c.Mesh.Vertices.Count, c.Mesh.HasFaces));
        }

        [Fact]
        public void MatchedIndexReaderShiftsOneBasedIndices()
        {
            // Every vt and vn index equals its position index, as this reader assumes. OBJ indices
            // start at 1, so vt 3 lands at entry 2.
            using var obj = new TempFile("v 0 0 0\nv 1 0 0\nv 1 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvn 0 0 1\nvn 0 0 1\nvn 0 0 1\nf 1/1/1 2/2/2 3/3/3\n");
            var c = Assert.Single(ObjLoader.ReadMeshOBJWithAssumedMatchingFaceIndexComponents(obj.Path, new Dictionary<string, MaterialInfo>()).Components);
            Assert.Equal(new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(1, 1, 0) }, c.Mesh.Vertices);
            Assert.Equal(new Float2(1, 1), c.Mesh.TextureCoordinates[2]);
        }
    }
}
