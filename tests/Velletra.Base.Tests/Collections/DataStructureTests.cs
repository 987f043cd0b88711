/*
 * Tests a min-heap, counted sets, an LRU cache, a sampling set and a buffer pool, each only
 * through its public calls.
 */
using System.Linq;
using Velletra.Base.Collections;
using Xunit;

namespace Velletra.Base.Tests.Collections
{
    public class DataStructureTests
    {
        [Fact]
        public void HeapCountedSetsSamplingAndCacheDoTheirJobs()
        {
            var heap = new MinHeap<string>();
            foreach (var (k, v) in new[] { (5.0, "e"), (1.0, "a"), (3.0, "c"), (4.0, "d"), (2.0, "b") }) heap.Insert(k, v);
            // Keys go in unsorted and pop in ascending order; after five pops the heap is empty,
            // so both finds below return false.
            Assert.Equal("abcde", string.Concat(Enumerable.Range(0, 5).Select(_ => heap.Pop())));
            Assert.False(heap.FindValue(v => v == "e"));
            Assert.False(heap.Find(k => k > 0, out _));
            var counted = new CountedSet<string>();
            counted.Insert("x");
            counted.Insert("x");
            // Remove returns true only when the last copy goes, so two inserts need two removes.
            Assert.False(counted.Remove("x"));
            Assert.True(counted.Remove("x"));
            Assert.False(counted.Contains("x"));
            var cache = new LRUCache<string>(2);
            foreach (var s in new[] { "p", "q", "r" }) cache.Store(s);
            // With capacity 2, storing "r" evicts "p", the oldest entry.
            Assert.Null(cache.Find("p"));
            Assert.Equal("q", cache.Lookup(cache.Find("q").Value));

            var withData = new CountedSetWithData<string, int>();
            withData.Insert("k", 1);
            withData.InsertAndOverride("k", 3);
            Assert.False(withData.Remove("k", out var data));
            Assert.True(withData.Remove("k", out data));
            Assert.Equal(3, data);
            var sampling = new SamplingSet<string>();
            foreach (var s in new[] { "a", "b", "c" }) sampling.Insert(s);
            sampling.Remove("b");
            // Sorting puts null first, so this expects the three draws to give "a", "c" and null
            // in some order.
            Assert.Equal(new[] { null, "a", "c" }, new[] { sampling.SampleRandom(), sampling.SampleRandom(), sampling.SampleRandom() }.OrderBy(s => s));
            var pool = new BufferPool();
            var first = pool.Get(8);
            first.Dispose();
            // The second Dispose must not pool the buffer twice: the next Get reuses it and the
            // one after gets a new buffer.
            first.Dispose();
            Assert.Same(first.Buf, pool.Get(8).Buf);
            Assert.NotSame(first.Buf, pool.Get(8).Buf);
        }
    }
}
