/*
 * Converts meshes to triangle strips and back with MeshOperator and checks that the same triangles
 * with the same winding return. Canon removes differences in starting corner, so reordered output
 * can still be compared.
 */
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class TriangleStripTests
    {
        // A triangle with its smallest index first, so equal triangles of equal winding compare equal.
        static Int3 Canon(Int3 f) => f.x <= f.y && f.x <= f.z ? f : f.y <= f.z ? new Int3(f.y, f.z, f.x) : new Int3(f.z, f.x, f.y);

        [Fact]
        public void TessellatedPlaneGoesToStripsAndBack()
        {
            var plane = ProceduralMeshCreator.GeneratePlane(new ProceduralPlaneData { Tesselation = new Int2(4, 4) });
            Assert.Equal(32, plane.Faces.Count);
            var strip = MeshOperator.ConvertToTriangleStrips(plane);
            Assert.True(strip.HasFacesStrip && !strip.HasFaces);
            MeshOperator.ConvertFromTriangleStrips(strip);
            // Strip building may reorder triangles and start them at another corner, so both sides
            // are put in canonical form and sorted before comparing.
            Assert.Equal(plane.Faces.Select(Canon).OrderBy(f => (f.x, f.y, f.z)), strip.Faces.Select(Canon).OrderBy(f => (f.x, f.y, f.z)));
        }

        [Fact]
        public void NaiveStripsAndStripExpansionKeepWinding()
        {
            var box = G.Box();
            var faces = box.Faces.ToList();
            MeshOperator.ConvertToNaiveTriangleStrips(box);
            // The box's 12 triangles take 60 strip indices, five for each triangle.
            Assert.Equal(60, box.FacesStrip.Count);
            MeshOperator.ConvertFromTriangleStrips(box);
            // Naive strips give back the original faces in their original order and starting
            // corner.
            Assert.Equal(faces, box.Faces);
            // The strip 0,1,2,3,3 yields (0,1,2), then (1,2,3) flipped to (1,3,2) to keep the
            // winding, and the repeated index makes (2,3,3), which is dropped.
            Assert.Equal(new[] { new Int3(0, 1, 2), new Int3(1, 3, 2) }, MeshOperator.BuildFacesFromFacesStrip(new List<int> { 0, 1, 2, 3, 3 }));
        }
    }
}
