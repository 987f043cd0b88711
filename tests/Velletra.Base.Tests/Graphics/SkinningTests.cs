/*
 * Applies joint matrices to a mesh through per-vertex transform indices and weights, using
 * ProjectSkinningTransform for the whole mesh and ProjectSkinnedVertex for one vertex.
 * RecomputeMaxTransformIndexCount runs after the indices are added and before projecting.
 */
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class SkinningTests
    {
        [Fact]
        public void SkinsBoxToTranslatedJoint()
        {
            var box = G.Box();
            box.CreateTransformIndexList8(24);
            // Every vertex is bound to joint 0 with weight 1.
            for (int i = 0; i < 24; i++) box.AddTransformIndex((byte)0, 1f);
            box.RecomputeMaxTransformIndexCount();
            var s = MeshOperator.ProjectSkinningTransform(box, new[] { Matrix34.Translation(10, 0, 0) });
            // Vertex 0 at (-0.5, -0.5, 0.5) moves 10 along X to (9.5, -0.5, 0.5).
            Assert.Equal(new Float3(9.5f, -.5f, .5f), s.Vertices[0]);
            // A pure translation leaves normals and faces unchanged.
            Assert.Equal(box.Normals, s.Normals);
            Assert.Equal(box.Faces, s.Faces);
        }

        [Fact]
        public void BlendsWeightedJointsAndSkipsEmptySlots()
        {
            var m = G.Tri(Float3.ZAxis);
            m.CreateTransformIndexList16F(3);
            // Only slots 0 and 1 carry weight; the slots holding 32767 have weight 0 and are
            // skipped.
            for (int i = 0; i < 3; i++) m.AddTransformIndex(new Short4(0, 1, 32767, 32767), new Float4(0.25f, 0.75f, 0, 0));
            m.RecomputeMaxTransformIndexCount();
            // Two slots are in use, so the maximum index count is 2.
            Assert.Equal(2, m.MaxTransformIndexCount);
            MeshOperator.ProjectSkinnedVertex(m, new[] { Matrix34.Translation(4, 0, 0), Matrix34.Translation(0, 8, 0) }, 1, out var v, out var n, out _);
            // The blend 0.25·(4,0,0) + 0.75·(0,8,0) = (1,6,0) added to vertex 1 at (1,0,0) gives
            // (2,6,0), and translations leave the normal at +Z.
            Assert.Equal((new Float3(2, 6, 0), Float3.ZAxis), (v, n));
        }
    }
}
