/*
 * Writes meshes and models with ObjWriter and reads them back with both ObjLoader readers. Checks
 * cover counts and UVs, vt and vn indexing across several components, null models in the input
 * list, number format under a comma-decimal culture, and a strip-only component written out as
 * triangles. Each round trip overwrites the same temporary file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class ObjWriterTests
    {
        [Fact]
        public void WritesQuadAndReadsItBack()
        {
            using var src = new TempFile(ObjLoaderTests.Quad);
            using var dst = new TempFile();
            var none = new Dictionary<string, MaterialInfo>();
            var model = ObjLoader.ReadMeshOBJ(src.Path, none);
            // Writes only the first component's mesh.
            ObjWriter.WriteMeshOBJ(model.Components[0].Mesh, dst.Path);
            // Both readers must accept the written file and rebuild the same quad with the same
            // UVs.
            foreach (var back in new[] { ObjLoader.ReadMeshOBJ(dst.Path, none), ObjLoader.ReadMeshOBJWithAssumedMatchingFaceIndexComponents(dst.Path, none) })
            {
                var mesh = Assert.Single(back.Components).Mesh;
                Assert.Equal((4, 2), (mesh.Vertices.Count, mesh.Faces.Count));
                Assert.Equal(model.Components[0].Mesh.TextureCoordinates, mesh.TextureCoordinates);
            }

            // The null model in the middle is skipped, so two components come back, and the second
            // keeps its vertices in order.
            ObjWriter.WriteModelsOBJ(new[] { model, null, model }, dst.Path);
            var two = ObjLoader.ReadMeshOBJ(dst.Path, none);
            Assert.Equal(2, two.Components.Count);
            Assert.Equal(new Float3(1, 1, 0), two.Components[1].Mesh.Vertices[2]);

            // A mesh without UVs or normals before one with them: the box's corners point at its own vt and vn lines.
            Model Single(Mesh m) { var md = new Model(); md.Components.Add(new ModelComponent(m, new MaterialInfo())); return md; }
            var box = G.Box();
            ObjWriter.WriteModelsOBJ(new[] { Single(G.Tri()), Single(box) }, dst.Path);
            var read = ObjLoader.ReadMeshOBJ(dst.Path, none).Components[1].Mesh;
            // Compared as a set of (position, UV, normal) triples, so the check holds whatever
            // order or sharing the reader produces for vertices.
            var written = Enumerable.Range(0, box.Vertices.Count).Select(i => (box.Vertices[i], box.TextureCoordinates[i], box.Normals[i])).ToHashSet();
            Assert.All(Enumerable.Range(0, read.Vertices.Count), i => Assert.Contains((read.Vertices[i], read.TextureCoordinates[i], read.Normals[i]), written));
        }

        [Fact]
        public void WritesMeshWithoutNormalsOrUVs()
        {
            using var f = new TempFile();
            var tri = G.Tri();
            tri.Vertices[1] = new Float3(1.5f, 0, 0);
            // Keeps the current culture so the finally block can restore it even if writing or
            // reading throws.
            var culture = CultureInfo.CurrentCulture;
            Mesh read;
            try
            {
                // German formats decimals with a comma, but the file must still contain "1.5".
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                ObjWriter.WriteMeshOBJ(tri, f.Path);
                read = ObjLoader.ReadMeshOBJ(f.Path, new Dictionary<string, MaterialInfo>()).Components[0].Mesh;
            }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Contains("v 1.5 0 0", File.ReadAllText(f.Path));
            // Without UVs or normals, the face line holds bare vertex indices.
            Assert.Contains("f 1 2 3", File.ReadAllText(f.Path));
            Assert.Single(read.Faces);
            Assert.Contains(new Float3(1.5f, 0, 0), read.Vertices);
        }

        [Fact]
        public void WritesAStripOnlyComponentAsItsTriangles()
        {
            using var f = new TempFile();
            var model = new Model();
            // A 4×4 tessellation gives 4·4·2 = 32 triangles.
            var plane = ProceduralMeshCreator.GeneratePlane(new ProceduralPlaneData { Tesselation = new Int2(4, 4) });
            model.Components.Add(new ModelComponent(MeshOperator.ConvertToTriangleStrips(plane), new MaterialInfo()));
            ObjWriter.WriteModelsOBJ(new[] { model }, f.Path);
            // The component has only strip faces, yet the file must read back as 32 triangle
            // faces.
            Assert.Equal(32, ObjLoader.ReadMeshOBJ(f.Path, new Dictionary<string, MaterialInfo>()).Components[0].Mesh.Faces.Count);
        }
    }
}
