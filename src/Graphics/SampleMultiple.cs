/*
 * Keeps a sorted list of ints that can be filled with ranges, searched and shrunk by binary
 * search, and sampled at random.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Graphics
{
    public class IntComparer : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            return x - y;
        }
    }

    public class OrderedSelectionIntSet
    {
        // the sorted set
        List<int> set = new List<int>();
        Random rand = new Random();

        public void InsertRange(int min, int maxinclusive)
        {
            // Appends without sorting, so ranges must go in ascending, non-overlapping order for
            // the binary searches to stay correct.
            for (int i = min; i <= maxinclusive; i++)
            {
                set.Add(i);
            }
        }

        public void Remove(int t)
        {
            int index = set.BinarySearch(t, new IntComparer());
            if (index >= 0)
            {
                set.RemoveAt(index);
            }
        }

        public bool Contains(int t)
        {
            return set.BinarySearch(t, new IntComparer()) >= 0;
        }

        public int GetRemainingCount()
        {
            return set.Count;
        }

        public int SelectRandom()
        {
            // The set must not be empty: with Count 0 the modulus throws. Otherwise the modulus
            // keeps the index below Count.
            int randindex = ((int)(rand.NextDouble() * set.Count)) % set.Count;
            return set[randindex];
        }
    }
}
