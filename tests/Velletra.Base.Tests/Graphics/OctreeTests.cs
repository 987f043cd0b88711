/*
 * Places string objects into an Octree by position and size, and queries a node's whole domain,
 * the objects attached to the node itself and those in its descendant cells. A second, smaller
 * tree shows that an object outside the root is rejected and that GetCell returns null there.
 */
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class OctreeTests
    {
        [Fact]
        public void FindsObjectsInCellsAndAtTheRoot()
        {
            var tree = new Octree<string>(Float3.Origin, 8);
            Assert.True(tree.AddObject("a", new Float3(1, 1, 1), 1));
            Assert.True(tree.AddObject("b", new Float3(-3, -3, -3), 1));
            Assert.True(tree.AddObject("c", new Float3(1.2f, 1.1f, 1.3f), 1));
            Assert.Equal(new[] { "a", "b", "c" }, tree.GetAllObjectsWithinThisDomain().OrderBy(s => s));
            Assert.Equal(new[] { "a", "b", "c" }, tree.GetAllDescendantCellObjects().OrderBy(s => s));
            // The cell found for (1,1,1) at size 1 holds only "a", so "c" went to another node
            // despite being close by.
            var cell = tree.GetCell(new Float3(1, 1, 1), 1);
            Assert.Equal(new[] { "a" }, cell.GetAllObjectsWithinThisDomain());
            Assert.Equal(new[] { "a" }, cell.GetAllObjectsAttachedToThisNode());
            // "a" is attached to this cell itself, so the cell's descendants hold nothing.
            Assert.Empty(cell.GetAllDescendantCellObjects());

            tree = new Octree<string>(Float3.Origin, 1);
            Assert.True(tree.AddObject("root", new Float3(0.5f, 0, 0), 1));
            // (5,0,0) lies outside a root of extent 1, so AddObject returns false and the object
            // is not stored.
            Assert.False(tree.AddObject("far", new Float3(5, 0, 0), 1));
            Assert.Equal(new[] { "root" }, tree.GetAllObjectsWithinThisDomain());
            Assert.Null(tree.GetCell(new Float3(5, 0, 0), 1));
        }
    }
}
