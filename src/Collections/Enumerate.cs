using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Presents some nice ways to construct enumerations without the boilerplate sometimes.
    /// </summary>
    public static class Enumerate
    {
        public static IEnumerable<int> Range(int min, int max)
        {
            // Both bounds are inclusive: Range(2, 4) yields 2, 3, 4. When min is greater than max,
            // nothing is yielded.
            for (int i = min; i <= max; i++)
                yield return i;
        }

        public static IEnumerable<T> Single<T>(T t)
        {
            yield return t;
        }

        public static IEnumerable<IEnumerable<T>> GetPermutations<T>(IEnumerable<T> list, int length)
        {
            if (length == 1) return list.Select(t => new T[] { t });

            // Elements are excluded with Contains, so repeated values in the input act as one
            // element. Example: length 2 over {a,b,c} gives 6 ordered pairs. The input is
            // enumerated many times.
            return GetPermutations(list, length - 1).SelectMany(t => list.Where(e => !t.Contains(e)),
                (t1, t2) => t1.Concat(new T[] { t2 }));
        }

        /// <summary>
        /// Enumerates the given t's, filtering out the nulls.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static IEnumerable<T> TheseUnlessNull<T>(params T[] ts) where T : class
        {
            if (ts == null)
                yield break;
            foreach (var t in ts)
                if (t != null)
                    yield return t;
        }

    }
}
