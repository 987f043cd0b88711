/*
 * Checks that combining meshes appends vertices, offsets face indices and fills missing
 * attributes, so the result stays aligned per vertex. Covers Combine over a list,
 * transform-and-merge, and Assimilate into an existing mesh with and without transform indices.
 */
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class MeshCombinerTests
    {
        [Fact]
        public void CombinesAndMergesBoxes()
        {
            var box = G.Box();
            var c = MeshCombiner.Combine(new List<Mesh> { box, G.Box() });
            Assert.Equal((48, 24), (c.Vertices.Count, c.Faces.Count));
            // The second box's faces are shifted by the 24 vertices before them, so face 12 is its
            // first face plus 24.
            Assert.Equal(new Int3(box.Faces[0].x + 24, box.Faces[0].y + 24, box.Faces[0].z + 24), c.Faces[12]);
            Assert.Null(MeshCombiner.Combine(new List<Mesh>()));

            var m = MeshOperator.ApplyTransformAndMerge(G.Box(), Matrix34.Translation(3, 0, 0));
            Assert.Equal(48, m.Vertices.Count);
            // The original box spans -0.5..0.5 and the copy moved by 3 spans 2.5..3.5, giving
            // -0.5..3.5 overall.
            Assert.Equal((-.5f, 3.5f), (m.BoundingBox.min.X, m.BoundingBox.max.X));
            Assert.True(m.CheckArrayLengthMatching());
            Assert.Equal(m.Normals.Take(24), m.Normals.Skip(24));
            Assert.Equal(m.TextureCoordinates.Take(24), m.TextureCoordinates.Skip(24));
        }

        [Fact]
        public void AddedAttributesLandAfterTheBaseVertices()
        {
            var zero = Enumerable.Repeat(Float3.Origin, 3);
            var c = MeshCombiner.Combine(new List<Mesh> { G.Tri(), G.Tri(new Float3(0, 0, 7)) });
            // The first triangle has no normals, so zero normals fill its three slots ahead of the
            // second's.
            Assert.Equal(zero.Concat(Enumerable.Repeat(new Float3(0, 0, 7), 3)), c.Normals);

            var t = G.Tri();
            MeshCombiner.Assimilate(t, G.Tri(new Float3(0, 0, 7)), Matrix34.Translation(1, 0, 0));
            // The added normals (0, 0, 7) come out as the unit Z axis: the translation does not
            // move them and their length is not kept.
            Assert.Equal(zero.Concat(Enumerable.Repeat(Float3.ZAxis, 3)), t.Normals);

            var skinned = G.Tri();
            skinned.CreateTransformIndexList8(3);
            for (int i = 0; i < 3; i++) skinned.AddTransformIndex((byte)4, 1f);
            var s = G.Tri();
            MeshCombiner.AssimilateWithTransformIndex(s, G.Tri(), 5);
            // The target had no index list, so its own vertices get 0 and the added ones the given
            // 5.
            Assert.Equal(new byte[] { 0, 0, 0, 5, 5, 5 }, s.TransformIndices8.Select(b => b.a));
            var k = G.Tri();
            MeshCombiner.Assimilate(k, skinned);
            // Indices taken from a skinned source land after zeros for the target's own vertices.
            Assert.Equal(new byte[] { 0, 0, 0, 4, 4, 4 }, k.TransformIndices8.Select(b => b.a));
        }
    }
}
