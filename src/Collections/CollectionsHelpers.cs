/*
 * Null-aware equality for sequences and lists, dictionary inversion, and walking a parent chain up
 * to its root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Velletra.Base.Collections
{

    public static class CollectionsHelpers
    {
        public static bool CollectionsAreEqual<T>(IEnumerable<T> l1, IEnumerable<T> l2)
        {
            // Exactly one null means unequal and two nulls mean equal; otherwise SequenceEqual
            // compares elements with the default comparer.
            if ((l1 == null) != (l2 == null))
                return false;
            if (l1 == null && l2 == null)
                return true;
            return l1.SequenceEqual(l2);
        }

        public static bool ListsAreEqual<T>(IList<T> l1, IList<T> l2)
        {
            if ((l1 == null) != (l2 == null))
                return false;
            if (l1 == null && l2 == null)
                return true;
            if (l1.Count != l2.Count)
                return false;
            // Per element, a null equals only a null; otherwise Equals is called on the first
            // list's item.
            for (int i = 0; i < l1.Count; ++i)
                if (!((l1[i] == null || l2[i] == null) ? (l1[i] == null && l2[i] == null) : l1[i].Equals(l2[i])))
                    return false;
            return true;
        }

        public static Dictionary<T, V> InverseDictionary<T, V>(this Dictionary<V, T> d)
        {
            Dictionary<T, V> r = new Dictionary<T, V>();
            // Uses the eager ForEach extension; a value that occurs twice makes Add throw.
            d.ForEach(x => r.Add(x.Value, x.Key));
            return r;
        }

        /// <summary>
        /// parentFunc must eventually return null; the last non-null node is returned.
        /// </summary>
        public static T FindRoot<T>(T cur, Func<T,T> parentFunc) where T : class
        {
            while (true)
            {
                var parent = parentFunc(cur);
                if (parent == null)
                    return cur;
                cur = parent;
            }
        }
    }
}
