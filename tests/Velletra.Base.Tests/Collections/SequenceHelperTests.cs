/*
 * Tests tree walks, best-item search, sorted insert, pairing, ranges, memoizing and list equality.
 */
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;
using Xunit;

namespace Velletra.Base.Tests.Collections
{
    public class SequenceHelperTests
    {
        [Fact]
        public void WalksSearchesSortsPairsRangesAndMemoizes()
        {
            var walk = 1.AsBreadthFirstEnumerable(n => n < 4 ? new[] { 2 * n, 2 * n + 1 } : new int[0]).ToList();
            Assert.Equal(Enumerable.Range(1, 7), walk.Select(t => t.Item1));
            // The second item is the depth: node 1 at 0, its children 2 and 3 at 1, and 4 to 7 at
            // 2.
            Assert.Equal(new[] { 0, 1, 1, 2, 2, 2, 2 }, walk.Select(t => t.Item2));
            Assert.Equal("bbb", new[] { "a", "bbb", "cc" }.FindBest(s => s.Length));
            var sorted = new List<int> { 1, 3, 5 };
            sorted.AddSorted(4, (a, b) => a.CompareTo(b));
            Assert.Equal(new[] { 1, 3, 4, 5 }, sorted);
            // Pairs do not overlap, and the odd fifth item is dropped.
            Assert.Equal(new[] { "(1, 2)", "(3, 4)" }, new[] { 1, 2, 3, 4, 5 }.Pairwise().Select(p => p.ToString()));
            // Unlike Enumerable.Range, the second argument is an end, and it is excluded.
            Assert.Equal(new[] { 2, 3, 4 }, Enumerate.Range(2, 4));
            int calls = 0;
            var square = Memoizer.Memoize<int, int>(x => { calls++; return x * x; });
            // Multiplying by zero keeps the sum at 49 but still makes the second call, which the
            // memoizer answers without running the lambda.
            Assert.Equal(49, square(7) + 0 * square(7));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void VisitorStopsAndSkipsRepeatsAndDepthFirstSkipsNullChildren()
        {
            var visited = new List<string>();
            1.AsBreadthFirstVisitorNonRepeating(n => new[] { n % 3 + 1, n + 3 }, (n, depth) => { visited.Add($"{n}/{depth}"); return n < 4; });
            // From 1 the children are 2 and 4; 4 makes the visitor return false, which ends the
            // walk before 2's children are reached.
            Assert.Equal(new[] { "1/0", "2/1", "4/1" }, visited);
            Assert.Equal(new[] { 1, 2, 4, 5, 3 }, 1.AsDepthFirstEnumerable(n => n < 3 ? new[] { 2 * n, 2 * n + 1 } : null));
            Assert.True(CollectionsHelpers.ListsAreEqual(new List<string> { "a", null }, new List<string> { "a", null }));
        }
    }
}
