/*
 * Returns stored items in random order without repeats: each insert pushes the item into a
 * min-heap under a random key from [0, 1), and SampleRandom pops the smallest key. The map holds
 * that key, or -1 once an item is removed or sampled, so stale heap entries are skipped when
 * popped.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Collections
{
    public class SamplingSet<T>
    {
        Dictionary<T, double> map = new Dictionary<T, double>();
        MinHeap<T> allData = new MinHeap<T>();
        Random random = new Random();

        public void Insert(T arg)
        {
            if (map.ContainsKey(arg) && map[arg] > -1)
                return;

            var k = random.NextDouble();
            allData.Insert(k, arg);

            if (map.ContainsKey(arg))
            {
                map[arg] = k;
                return;
            }

            map.Add(arg, k);
        }

        public void Remove(T arg)
        {
            if (map.ContainsKey(arg))
            {
                map[arg] = -1;
            }
        }

        public bool Contains(T arg)
        {
            return map.ContainsKey(arg) && map[arg] > -1;
        }

        /// <summary>
        /// Counts heap entries, which can include removed items not yet popped.
        /// </summary>
        public int SamplesRemaining { get { return allData.Count;}}

        public T SampleRandom()
        {
            while (allData.Count > 0)
            {
                var r = allData.Pop();
                if (Contains(r))
                {
                    map[r] = -1;
                    return r;
                }
            }

            return default(T);
        }
    }
}
