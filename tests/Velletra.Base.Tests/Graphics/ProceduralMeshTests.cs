/*
 * Generates boxes, planes and spheres with ProceduralMeshCreator and checks their counts, bounds
 * and area. It then mirrors a triangle and a box with a negative X scale and checks that face
 * winding and normals still point outward.
 */
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class ProceduralMeshTests
    {
        [Fact]
        public void GeneratesBoxPlaneAndSphere()
        {
            var box = G.Box();
            // 24 vertices and 12 triangles are 4 vertices and 2 triangles per side, and the box
            // spans -0.5 to 0.5.
            Assert.Equal((24, 12), (box.Vertices.Count, box.Faces.Count));
            Assert.Equal((new Float3(-.5f, -.5f, -.5f), new Float3(.5f, .5f, .5f)), (box.BoundingBox.min, box.BoundingBox.max));
            var plane = ProceduralMeshCreator.GeneratePlane(new ProceduralPlaneData());
            Assert.Equal((4, 2), (plane.Vertices.Count, plane.Faces.Count));
            var sphere = ProceduralMeshCreator.GenerateSphere(null);
            Assert.Equal((300, 528), (sphere.Vertices.Count, sphere.Faces.Count));
            // Compared to two decimal places.
            Assert.Equal(12.37f, sphere.SurfaceArea, 2);
        }

        [Fact]
        public void MirroringTransformKeepsFacesAndNormalsOutward()
        {
            var t = G.Tri(Float3.ZAxis);
            // Scaling X by -1 reverses the winding, so TranslateMesh must keep both the +Z normal
            // and a face winding that points to +Z.
            MeshTranslator.TranslateMesh(t, Matrix34.Scale(new Float3(-1, 1, 1)));
            Assert.Equal(Float3.ZAxis, t.Normals[0]);
            Assert.True(G.FaceNormal(t, 0).Z > 0);

            var box = ProceduralMeshCreator.GenerateBox(new ProceduralBoxData { Transform = Matrix34.Scale(new Float3(-1, 1, 1)) });
            // Applied through the box's Transform, the same mirror gives vertex 16 a −X normal and
            // makes face 4 wind toward −X.
            Assert.Equal(Float3.NegXAxis, box.Normals[16]);
            Assert.True(Float3.Dot(G.FaceNormal(box, 4), Float3.NegXAxis) > 0);
        }
    }
}
