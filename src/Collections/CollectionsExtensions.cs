/*
 * Extension and helper methods over sequences, lists and dictionaries: graph walks driven by a
 * caller-supplied children function, best-score searches, ways to join sequences, sorted-list
 * insertion through a shared binary search, and small lookup helpers. Methods that use yield are
 * iterators, so their work, including any argument checks inside them, runs only when the result
 * is enumerated, and runs again on each re-enumeration. The two breadth-first methods share
 * BreadthFirstSearchRecord as their queue entry. AddSorted and RemoveSorted both rely on
 * BinarySearchIndexOf, which needs the list already ordered by the same comparison. Func
 * parameters with two type arguments bind to the nested Func delegate declared in this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Velletra.Base.Collections
{
    public static class CollectionsExtensions
    {
        /// <summary>
        /// Return the visited items in the tree, breadth first, returns a pair about the object, and its graph distance from the root
        /// You have to give it a function to find the children of a node in the graph
        /// you can then use a linq extension on the output, to select part of the structure. Like.. the arrangement of nodes at Graph Distance 2
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="head"></param>
        /// <param name="childrenFunc"></param>
        /// <returns></returns>
        public static IEnumerable<Tuple<T, int>> AsBreadthFirstEnumerable<T>(this T head, Func<T, IEnumerable<T>> childrenFunc)
        {
            // The queue order yields every node at depth d before any node at depth d + 1. No
            // visited set is kept, so childrenFunc must describe a tree or an acyclic graph, and a
            // node reachable by several paths is yielded once per path.
            Queue<BreadthFirstSearchRecord<T>> liveList = new Queue<BreadthFirstSearchRecord<T>>();

            liveList.Enqueue(new BreadthFirstSearchRecord<T>() { Data = head, Depth = 0 });

            while (liveList.Count > 0)
            {
                BreadthFirstSearchRecord<T> op = liveList.Dequeue();
                // The node is yielded before its children are requested, so childrenFunc runs for
                // a node only when the consumer asks for the next item, and stopping early leaves
                // deeper nodes unexpanded.
                yield return new Tuple<T, int>(op.Data, op.Depth);

                // childrenFunc must not return null here, because foreach over null throws
                // NullReferenceException.
                foreach (var f in childrenFunc(op.Data))
                    liveList.Enqueue(new BreadthFirstSearchRecord<T>() { Data = f, Depth = op.Depth + 1 });
            }
        }

        /// <summary>
        /// Same shape as System.Func&lt;T, TResult&gt;; inside this class a two-type-argument Func
        /// resolves to this delegate, so those parameters accept lambdas and method groups but not
        /// an existing System.Func instance.
        /// </summary>
        public delegate Y Func<T, Y>(T arg);

        /// <summary>
        /// A Breadth Breadth first graph search. It takes a 'children' function, and the head of the graph. Also
        /// it takes a visitor. The visitor is called with the node, and its distance from the root. Its a bool return,
        /// false to stop the search
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="head"></param>
        /// <param name="childrenFunc"></param>
        /// <param name="visitor"></param>
        public static void AsBreadthFirstVisitorNonRepeating<T>(this T head, Func<T, IEnumerable<T>> childrenFunc,
            Visitor<T> visitor)
        {
            // Nodes are marked when they are queued, not when they are visited, so a node already
            // queued is not queued again and keeps the depth of the first, shortest, path that
            // reached it.
            Set<T> visited = new Set<T>();
            Queue<BreadthFirstSearchRecord<T>> liveList = new Queue<BreadthFirstSearchRecord<T>>();

            liveList.Enqueue(new BreadthFirstSearchRecord<T>() { Data = head, Depth = 0 });
            visited.Insert(head);

            while (liveList.Count > 0)
            {
                BreadthFirstSearchRecord<T> op = liveList.Dequeue();
                // Returning false ends the search at once: nodes already queued are not visited,
                // and this node's children are never requested.
                bool keepGoing = visitor(op.Data, op.Depth);

                // Before we continue the search.. we must look at all of our children, and insert any on the queue (without duplicated data)
                if (!keepGoing)
                    return;

                foreach (var f in childrenFunc(op.Data))
                {
                    // Not contained in our visited set yet...
                    if (!visited.Contains(f))
                    {
                        liveList.Enqueue(new BreadthFirstSearchRecord<T>() { Data = f, Depth = op.Depth + 1 });
                        visited.Insert(f);
                    }
                }
            }
        }


        /// <summary>
        /// Queue entry that pairs a node with its distance from the root; the root is 0 and each
        /// child is its parent's depth plus 1.
        /// </summary>
        public class BreadthFirstSearchRecord<T>
        {
            public T Data;
            public int Depth;
        }

        /// <summary>
        /// Called once per visited node with its distance from the root; return true to continue
        /// and false to stop.
        /// </summary>
        public delegate bool Visitor<T>(T ob, int graphdistance);


        /// <summary>
        /// Pre-order recursive walk: the node first, then each child's whole subtree in order, so a
        /// tree a(b(d), c) yields a, b, d, c. Each level of depth adds a nested iterator, and a
        /// cycle in childrenFunc makes the walk endless.
        /// </summary>
        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this T head, Func<T, IEnumerable<T>> childrenFunc)
        {
            yield return head;
            // childrenFunc is called twice per node, once for this null check and once to
            // enumerate, so it should return the same children on both calls.
            if (childrenFunc(head) == null)
                yield break;

            // ToList takes a snapshot of the children before recursing, so the consumer can change
            // the child collection during the walk without breaking this loop; null children are
            // skipped.
            foreach (var r in childrenFunc(head).ToList())
                if (r != null)
                    foreach (var op in r.AsDepthFirstEnumerable(childrenFunc))
                        yield return op;
        }


        /// <summary>
        /// Runs the same pre-order walk over each root in turn, and a null roots sequence yields
        /// nothing. The roots are copied with ToList, but each root's children are read live, and a
        /// null root is still yielded and passed to childrenFunc.
        /// </summary>
        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this IEnumerable<T> roots, Func<T, IEnumerable<T>> childrenFunc)
        {
            if (roots == null)
                yield break;

            foreach(T head in roots.ToList())
            {
                yield return head;
                if (childrenFunc(head) != null)
                    foreach (var r in childrenFunc(head))
                        if (r != null)
                            foreach (var op in r.AsDepthFirstEnumerable(childrenFunc))
                                yield return op;
            }
        }

        /// <summary>
        /// FindBestValue without the score; an empty set gives default(T).
        /// </summary>
        public static T FindBest<T>(this IEnumerable<T> set, Func<T, float> ratingFunc)
        {
            return set.FindBestValue(ratingFunc).A;
        }

        /// <summary>
        /// Linear scan that keeps the first item with the highest score; because the test is
        /// strict, ties keep the earlier item. An empty set, or one whose scores are all NaN or
        /// negative infinity, returns default(T) with negative infinity. Example: scores 2, 5, 5
        /// pick the second item, with score 5.
        /// </summary>
        public static Pair<T, float> FindBestValue<T>(this IEnumerable<T> set, Func<T, float> ratingFunc)
        {
            float high = float.NegativeInfinity;
            T thing = default(T);

            foreach (var f in set)
            {
                float res = ratingFunc(f);
                if (res > high)
                {
                    high = res;
                    thing = f;
                }
            }
            return new Pair<T, float>(thing, high);
        }

        /// <summary>
        /// FindBestValueWithMinimum without the score; gives default(T) when no item reaches
        /// minallowed.
        /// </summary>
        public static T FindBestWithMinimum<T>(this IEnumerable<T> set, float minallowed, Func<T, float> ratingFunc)
        {
            return set.FindBestValueWithMinimum(minallowed, ratingFunc).A;
        }

        /// <summary>
        /// Like FindBestValue, but items scoring below minallowed are never chosen, and the minimum
        /// is inclusive. Example: minallowed 3 with scores 1, 3, 2 picks the second item with 3;
        /// with scores 1, 2 it returns default(T) and negative infinity.
        /// </summary>
        public static Pair<T, float> FindBestValueWithMinimum<T>(this IEnumerable<T> set, float minallowed, Func<T, float> ratingFunc)
        {
            float high = float.NegativeInfinity;
            T thing = default(T);

            foreach (var f in set)
            {
                float res = ratingFunc(f);
                if (res > high && res >= minallowed)
                {
                    high = res;
                    thing = f;
                }
            }
            return new Pair<T, float>(thing, high);
        }

        /// <summary>
        /// Linear search from the front; returns -1 when nothing matches or the list is empty.
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> list, Predicate<T> pred) {
            for (int i = 0; i < list.Count; ++i)
                if (pred(list[i]))
                    return i;
            return -1;
        }

        /// <summary>
        /// Zero-based position, in enumeration order, of the first highest-scoring item; -1 for an
        /// empty set or when no score beats negative infinity.
        /// </summary>
        public static int FindBestIndex<T>(this IEnumerable<T> set, Func<T, float> ratingFunc)
        {
            float high = float.NegativeInfinity;
            int index = -1;
            int idxRunning = 0;
            foreach (var f in set)
            {
                float res = ratingFunc(f);
                if (res > high)
                {
                    high = res;
                    index = idxRunning;
                }
                idxRunning++;
            }
            return index;
        }

        /// <summary>
        /// FindBestIndex with an inclusive minimum, giving -1 when no item scores at least
        /// minallowed. Example: minallowed 4 with scores 5, 3, 7 gives 2.
        /// </summary>
        public static int FindBestIndexWithMinimum<T>(this IEnumerable<T> set, float minallowed, Func<T, float> ratingFunc)
        {
            float high = float.NegativeInfinity;
            int index = -1;

            int idxRunning = 0;

            foreach (var f in set)
            {
                float res = ratingFunc(f);
                if (res > high && res >= minallowed)
                {
                    high = res;
                    index = idxRunning;
                }
                idxRunning++;
            }
            return index;
        }

        /// <summary>
        /// Fisher-Yates shuffle of a copy; the input list is left unchanged.
        /// </summary>
        public static IList<T> Shuffle<T>(this IList<T> inlist)
        {
            Random rng = new Random();
            int n = inlist.Count;

            IList<T> r = new List<T>(inlist);

            // n walks down from the end to 1, and slot n is swapped with a random slot in 0..n
            // inclusive; 4 items use n = 3, 2, 1. Lists of 0 or 1 items come back as unchanged
            // copies.
            while (n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                T value = r[k];
                r[k] = r[n];
                r[n] = value;
            }
            return r;
        }


        /// <summary>
        /// Yields items until the first one that matches until. That item and all items after it
        /// are not yielded, and the source is not read any further.
        /// </summary>
        public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> source, Predicate<T> until)
        {
            foreach (var ob in source)
            {
                if (until(ob)) break;
                yield return ob;
            }
        }

        /// <summary>
        /// items comes before source only when condition is true; otherwise items is never
        /// enumerated.
        /// </summary>
        public static IEnumerable<T> PrependIf<T>(this IEnumerable<T> source, bool condition, IEnumerable<T> items)
        {
            if (condition)
                foreach (var f in items)
                    yield return f;

            foreach (var f in source)
                yield return f;
        }

        public static IEnumerable<T> PrependIf<T>(this IEnumerable<T> source, bool condition, T item)
        {
            if (condition)
                yield return item;

            foreach (var f in source)
                yield return f;
        }

        /// <summary>
        /// items must not be null; both sequences are read lazily, items first.
        /// </summary>
        public static IEnumerable<T> Prepend<T>(this IEnumerable<T> source, IEnumerable<T> items)
        {
            foreach (var f in items)
                yield return f;
            
            foreach (var f in source)
                yield return f;
        }

        /// <summary>
        /// Composes n+1 enumerables, [enumerables..], and t
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static IEnumerable<T> And<T>(this IEnumerable<T> enumerable, T t)
        {
            // A null enumerable counts as empty and a null t is left out, so And(null, null)
            // yields nothing.
            if (enumerable != null)
                foreach (var p in enumerable)
                    yield return p;

            if (t != null)
                yield return t;
        }

        /// <summary>
        /// Not an extension method, so it is called by class name; a null array and null entries
        /// both count as empty.
        /// </summary>
        public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] enumerables)
        {
            if (enumerables == null)
                yield break;

            foreach (var en in enumerables)
                if (en != null)
                    foreach (var p in en)
                        yield return p;
        }

        /// <summary>
        /// Composes only two iterators. Enumerable the 'then' t.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static IEnumerable<T> And<T>(this IEnumerable<T> enumerable, IEnumerable<T> ts)
        {
            if (enumerable != null)
                foreach (var p in enumerable)
                    yield return p;
            if(ts != null)
                foreach (var p in ts)
                    yield return p;
        }

        /// <summary>
        /// A null first value is skipped, but t is always yielded, even when it is null.
        /// </summary>
        public static IEnumerable<T> And<T>(this T enumerated, T t)
        {
            if (enumerated != null)
                yield return enumerated;
            yield return t;
        }
        public static IEnumerable<T> And<T>(this T enumerated, IEnumerable<T> ts)
        {
            if (enumerated != null)
                yield return enumerated;
            if (ts != null)
                foreach (var p in ts)
                    yield return p;
        }



        /// <summary>
        /// t is yielded only when cond is true, even if t is null.
        /// </summary>
        public static IEnumerable<T> AndCond<T>(this IEnumerable<T> enumerable, bool cond, T t)
        {
            if (enumerable != null)
                foreach (var p in enumerable)
                    yield return p;

            if (cond)
                yield return t;
        }

        /// <summary>
        /// When cond is true, t must not be null, because foreach over null throws once enumeration
        /// reaches it.
        /// </summary>
        public static IEnumerable<T> AndCond<T>(this IEnumerable<T> enumerable, bool cond, IEnumerable<T> t)
        {
            if (enumerable != null)
                foreach (var p in enumerable)
                    yield return p;
            if (cond)
                foreach (var p in t)
                    yield return p;

        }

        /// <summary>
        /// One item when cond is true, otherwise an empty sequence.
        /// </summary>
        public static IEnumerable<T> EnumerateCond<T>(bool cond, T t)
        {
            if (cond)
                yield return t;
        }

        public static IEnumerable<T> Enumerate<T>(this T t)
        {
            yield return t;
        }

        /// <summary>
        /// Yields one clone, or nothing for null; the as cast gives null if Clone returns an object
        /// of another type.
        /// </summary>
        public static IEnumerable<T> EnumerateClone<T>(this T t) where T : class, ICloneable
        {
            if (t != null)
                yield return t.Clone() as T;
        }

        /// <summary>
        /// Or 'Top N' - searches a set and returns the items that rate the best, by some specified metric
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="set"></param>
        /// <param name="ratingFunc"></param>
        /// <param name="howMany"></param>
        /// <returns></returns>
        public static T[] FindBestN<T>(this IEnumerable<T> set, Func<T, float> ratingFunc, int howMany)
        {
            // Bests is kept sorted by score, highest first, and allItemsBest holds the matching
            // scores slot for slot.
            float[] allItemsBest = new float[howMany];
            T[] Bests = new T[howMany];

            // Items scoring at or below the starting sentinel never enter the result, and slots
            // that are never filled stay default(T).
            for (int i = 0; i < howMany; ++i)
            {
                Bests[i] = default(T);
                allItemsBest[i] = -1e8f; // some large negative number
            }

            foreach (var f in set)
            {
                float res = ratingFunc(f);
                // Finds the first slot this score beats, shifts the lower entries down one place
                // (dropping the last), and stores the item there. Example with howMany 3 and
                // scores 5, 9, 7: [5], then [9, 5], then [9, 7, 5]. An equal score goes after the
                // earlier one.
                for (int i = 0; i < howMany; ++i)
                {
                    if (res > allItemsBest[i])
                    {
                        // Shuffle all the bests down a slot..
                        for (int k = howMany - 1; k >= i + 1; --k)
                        {
                            allItemsBest[k] = allItemsBest[k - 1];
                            Bests[k] = Bests[k - 1];
                        }
                        // now fill this guy
                        Bests[i] = f;
                        allItemsBest[i] = res;
                        break;
                    }
                }
            }
            // Always howMany long, padded with default(T) when the set is shorter; a negative
            // howMany throws when the arrays are created.
            return Bests;
        }

        /// <summary>
        /// Or 'Top N' - searches a set and returns the items that rate the best, by some specified metric
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="set"></param>
        /// <param name="ratingFunc"></param>
        /// <param name="howMany"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindBestNWithMinimum<T>(this IEnumerable<T> set, Func<T, float> ratingFunc, float minimum, int howMany, int scanAtLeastCount = int.MaxValue)
        {
            // As an iterator, this scans nothing until the result is enumerated, and it rescans on
            // each enumeration.
            float[] allItemsBest = new float[howMany];
            T[] best = new T[howMany];

            for (int i = 0; i < howMany; ++i)
            {
                best[i] = default(T);
                allItemsBest[i] = -1e8f; // some large negative number
            }

            // itemsandscanningthusfar counts every item read; howManyFound counts only items at or
            // above minimum and limits how many slots are yielded.
            int itemsandscanningthusfar = 0, howManyFound = 0;
            bool scanComplete = false;
            foreach (var f in set)
            {
                itemsandscanningthusfar++;
                float res = ratingFunc(f);
                // The minimum is inclusive; items scoring below it are skipped but still count as
                // scanned.
                if (res < minimum)
                    continue;

                howManyFound++;

                for (int i = 0; i < howMany; ++i)
                {
                    if (res > allItemsBest[i])
                    {
                        // Shuffle all the bests down a slot..
                        for (int k = howMany - 1; k >= i + 1; --k)
                        {
                            allItemsBest[k] = allItemsBest[k - 1];
                            best[k] = best[k - 1];
                        }
                        // now fill this guy
                        best[i] = f;
                        allItemsBest[i] = res;
                        // Early stop: once at least scanAtLeastCount items have been read and the
                        // last slot holds a score above minimum, scanning ends. With the default
                        // int.MaxValue, that many items must be read first.
                        if (itemsandscanningthusfar >= scanAtLeastCount && allItemsBest[howMany - 1] > minimum)
                            scanComplete = true; // We know we've searched all of the items worth looking at.. so, we're at least at the minimum above..
                        break;
                    }
                }

                if (scanComplete)
                    break;
            }

            // Yields only filled slots, best first: the number of qualifying items, capped at
            // howMany.
            for (int i = 0; i < System.Math.Min(howManyFound,howMany); i++)
                yield return best[i];
        }



        /// <summary>
        /// Reads the whole set into a list. An empty set gives default(T), and a single item is
        /// returned without creating a Random.
        /// </summary>
        public static T TakeRandom<T>(this IEnumerable<T> set)
        {
            var allitems = set.ToList();
            if (allitems.Count == 0)
                return default(T);
            if (allitems.Count == 1)
                return allitems[0];
            // A new Random is made on each call. Next excludes its upper bound, so any index from
            // 0 to Count - 1 can be picked.
            return allitems[new Random().Next(0, allitems.Count)];
        }

        /// <summary>
        /// Unlike LINQ, this runs act on every item right away. It returns the same sequence, so
        /// enumerating the result again re-runs a lazy source.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumeration, Action<T> act)
        {
            foreach (T f in enumeration)
                act(f);
            return enumeration;
        }

        /// <summary>
        /// Yields the zero-based positions of matching items in order; index counts every item,
        /// whether it matched or not.
        /// </summary>
        public static IEnumerable<int> IndicesWhere<T>( this IEnumerable<T> enumeration, Predicate<T> pred)
        {
            int index = 0;

            foreach (var item in enumeration)
            {
                if (pred(item))
                    yield return index;
                index = index + 1; 
            }
            
        }

        /// <summary>
        /// Copies the first count items into a new array and pads the rest with default(T).
        /// Example: count 3 over [a] gives [a, default, default]; over five items it stops after
        /// three. A negative count throws when the array is created.
        /// </summary>
        public static T[] TakeWithPadding<T>(this IEnumerable<T> enumeration, int count)
        {
            int i = 0;

            T[] vls = new T[count];

            foreach (var f in enumeration)
            {
                if (i == count)
                    return vls;
                vls[i] = f;
                i++;
            }

            for (; i < count; ++i)
                vls[i] = default;

            return vls;
        }

        /// <summary>
        /// Concats all the things together into one list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static IEnumerable<T> ConcatL<T>(params IEnumerable<T>[] lists)
        {
            if(lists == null)
                yield break; // NULLSAFE

            foreach (var list in lists)
                if (list != null) // NULLSAFE on each component
                    foreach (var f in list)
                        yield return f;
        }

        /// <summary>
        /// Wraps the value type in a nullable so that a missing key gives null rather than default;
        /// a null dictionary also gives null.
        /// </summary>
        public static V? Lookup<K, V>(this IDictionary<K, V> dictionary, K key) where V : struct
        {
            if (dictionary == null)
                return null;
            if (dictionary.TryGetValue(key, out V value))
                return value;
            return null;
        }

        /// <summary>
        /// Reference-type version: a missing key or a null dictionary gives null, which looks the
        /// same as a stored null.
        /// </summary>
        public static V LookupC<K, V>(this IDictionary<K, V> dictionary, K key) where V : class
        {
            if (dictionary == null)
                return null;
            if (dictionary.TryGetValue(key, out V value))
                return value;
            return null;
        }

        /// <summary>
        /// An out-of-range index, including a negative one, gives default(V) instead of throwing.
        /// </summary>
        public static V Lookup<V>(this IList<V> list, int index)
        {
            if (index >= 0 && index < list.Count)
                return list[index];
            return default;
        }

        /// <summary>
        /// Walks inclusively from startIndex to endIndex, going backwards when start is larger.
        /// Example: FromTo(3, 1) yields items 3, 2, 1, and equal indices yield one item. Because
        /// this is an iterator, the range checks throw only when enumeration starts.
        /// </summary>
        public static IEnumerable<T> FromTo<T>(this IList<T> list, int startIndex, int endIndex)
        {
            if (startIndex < 0 || startIndex >= list.Count)
                throw new IndexOutOfRangeException("FromTo 'start' index out of bounds (" + startIndex + ")");

            if (endIndex < 0 || endIndex >= list.Count)
                throw new IndexOutOfRangeException("FromTo 'end' index out of bounds (" + endIndex + ")");

            int step = startIndex >= endIndex ? -1 : 1;
            for (int index = startIndex; index != endIndex + step; index += step)
                yield return list[index];
        }

        /// <summary>
        /// Sorts ascending by the sign of the score difference. scorer runs twice per comparison,
        /// List.Sort is not stable, and a NaN difference makes Math.Sign throw.
        /// </summary>
        public static void SortByScore<T>(this List<T> list, Func<T, float> scorer) {
            list.Sort((a, b) => System.Math.Sign(scorer(a) - scorer(b)));
        }
        /// <summary>
        /// Descending version of SortByScore; the operands are swapped.
        /// </summary>
        public static void SortByScoreReverse<T>(this List<T> list, Func<T, float> scorer) {
            list.Sort((a, b) => System.Math.Sign(scorer(b) - scorer(a)));
        }

        /// <summary>
        /// Nice little method to avoid the normal boilerplate, turns an iterable into a dictionary of LISTS
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="K"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="list"></param>
        /// <param name="keyDelegate"></param>
        /// <param name="valueDelegate"></param>
        /// <returns></returns>
        public static Dictionary<K, List<V>> ToDictionaryList<T, K, V>(this IEnumerable<T> list, Func<T, K> keyDelegate, Func<T, V> valueDelegate)
        {
            // Groups values by key and keeps encounter order inside each list; a key appears only
            // if at least one item produced it.
            Dictionary<K, List<V>> res = new Dictionary<K, List<V>>();
            foreach (var f in list)
            {
                List<V> l;
                K key = keyDelegate(f);
                if (!res.TryGetValue(key, out l))
                {
                    l = new List<V>();
                    res.Add(key, l);
                }
                l.Add(valueDelegate(f));
            }
            return res;
        }

        /// <summary>
        /// Reads the sequence into a list; null input or no items give null, so callers test for
        /// null instead of checking Count.
        /// </summary>
        public static List<T> ToListOrNullIfEmpty<T>(this IEnumerable<T> list)
        {
            if (list == null)
                return null;
            var lst = list.ToList();
            return (lst.Count == 0) ? null : lst;
        }

        /// <summary>
        /// Lists are read backwards by index, lazily. Other sequences are pushed whole onto a stack
        /// on the first MoveNext and then popped.
        /// </summary>
        public static IEnumerable<T> ReverseEnumerate<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable is IList<T> l)
            {
                for (var i = l.Count - 1; i >= 0; --i)
                    yield return l[i];
            }
            else
            {
                Stack<T> s = new Stack<T>();
                foreach (var f in enumerable)
                    s.Push(f);

                while (s.Count > 0)
                {
                    yield return s.Pop();
                }
            }
        }




        /// <summary>
        /// Pairs together X2i and X2i+1 <bf>i.e. Item 0 and 1 are a pair, then item 2 and 3 are a pair.. and so on</bf>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        public static IEnumerable<Pair<T, T>> Pairwise<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                yield break;

            // p holds the pending pair's first item, and a new Pair is created for each pair
            // yielded.
            Pair<T, T> p = null;

            foreach (var t in enumerable)
            {
                if (p == null)
                    p = new Pair<T, T>(t, default(T));
                else
                {
                    p.B = t;
                    yield return p;
                    // An odd final item leaves p set and is never yielded, so three items give one
                    // pair.
                    p = null;
                }
            }
        }


        /// <summary>
        /// Overlapping neighbours: n items give n - 1 pairs, and one item or none gives no pairs.
        /// </summary>
        public static IEnumerable<Pair<T, T>> PairwiseNoSkip<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                yield break;

            Pair<T, T> p = null;

            foreach (var t in enumerable)
            {
                if (p == null)
                    p = new Pair<T, T>(default(T), t);
                else
                {
                    // The same Pair instance is yielded every time and overwritten on the next
                    // step, so a caller that keeps pairs must copy their values before advancing.
                    p.A = p.B;
                    p.B = t;
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Passes non-overlapping triples to vCtor; one or two leftover items at the end are
        /// dropped. Example: seven items give two results.
        /// </summary>
        public static IEnumerable<V> Triowise<T,V>(this IEnumerable<T> enumerable, Func<T, T, T, V> vCtor)
        {
            if (enumerable == null)
                yield break;

            T ta = default(T), tb = default(T), tc = default(T);
            int numoneithertwoorthree = 0;

            foreach (var t in enumerable)
            {
                switch (numoneithertwoorthree)
                {
                    case 0:
                        ta = t;
                        break;
                    case 1:
                        tb = t;
                        break;
                    case 2:
                        tc = t;
                        yield return vCtor(ta,tb,tc);
                        break;
                    // The counter is reduced modulo 3, so only cases 0 to 2 ever occur.
                    default:
                        break;
                }
                numoneithertwoorthree = (numoneithertwoorthree + 1) % 3;
            }
        }


        /// <summary>
        /// Returns the element as a nullable, or null when the index is out of range.
        /// </summary>
        public static V? Get<V>(this V[] vs, int index) where V : struct
        {
            if (index >= 0 && index < vs.Length)
                return vs[index];
            return null;
        }
        public static V? Get<V>(this List<V> vs, int index) where V : struct
        {
            if (index >= 0 && index < vs.Count)
                return vs[index];
            return null;
        }

        /// <summary>
        /// Inserts a new key or overwrites an existing one; the ContainsKey check avoids the
        /// exception Add throws on a duplicate key.
        /// </summary>
        public static void AddOrSet<K,T>(this IDictionary<K, T> d, K key, T val) {
            if (d.ContainsKey(key)) {
                d[key] = val;
            } else d.Add(key, val);
        }


        /// <summary>
        /// Scans from the end, so the last match is returned; default(T) when nothing matches.
        /// </summary>
        public static T ListLastOrDefault<T>(this IList<T> l, Predicate<T> p) {
            for (int i = l.Count - 1; i >= 0; i--) {
                if (p(l[i])) return l[i];
            }
            return default(T);
        }


        /// <summary>
        /// The list must already be ordered by comparator. Appending is tried first, so an item
        /// equal to the last goes at the end; an item at or below the first goes to the front.
        /// Otherwise the insertion point comes from BinarySearchIndexOf. Example: adding 4 to [1,
        /// 3, 5] searches to ~2 and inserts at 2, giving [1, 3, 4, 5].
        /// </summary>
        public static void AddSorted<T>(this IList<T> @this, T item, Comparison<T> comparator)
        {
            if (@this.Count == 0)
            {
                @this.Add(item);
                return;
            }
            else if (comparator(@this[@this.Count - 1], item) <= 0)
            {
                @this.Add(item);
                return;
            }
            else if (comparator(@this[0], item) >= 0)
            {
                @this.Insert(0, item);
                return;
            }

            int index = BinarySearchIndexOf(@this, item, comparator);
            // A negative result is the complement of the insertion point. When an equal item is
            // found, its index is used as is, which places the new item before it.
            if (index < 0)
                index = ~index;
            @this.Insert(index, item);
        }

        /// <summary>
        /// Removes at most one element that compares equal to t, which among duplicates may be a
        /// different object; nothing happens when no element compares equal.
        /// </summary>
        public static void RemoveSorted<T>(this IList<T> @this, T t, Comparison<T> sorting)
        {
            int index = BinarySearchIndexOf(@this, t, sorting);
            if (index < 0)
                return;
            if (sorting(t, @this[index]) != 0)
                return;

            @this.RemoveAt(index);
        }

        /// <summary>
        /// Binary search over a list sorted by comparator; a null comparator falls back to
        /// Comparer&lt;T&gt;.Default.
        /// </summary>
        public static int BinarySearchIndexOf<T>(this IList<T> list, T value, Comparison<T> comparator)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            comparator = comparator ?? ((a, b) => Comparer<T>.Default.Compare(a,b));

            var lower = 0;
            var upper = list.Count - 1;

            while (lower <= upper)
            {
                // Computed as lower plus half the gap so the sum cannot overflow on very large
                // counts.
                var middle = lower + (upper - lower) / 2;
                var comparisonResult = comparator(value, list[middle]);
                if (comparisonResult == 0)
                    return middle;
                else if (comparisonResult < 0)
                    upper = middle - 1;
                else
                    lower = middle + 1;
            }

            // When nothing matches, this returns the bitwise complement of the insertion point,
            // which is always negative: searching 4 in [1, 3, 5] ends with lower 2 and returns -3.
            // With duplicates, any matching index may be returned.
            return ~lower;
        }

        /// <summary>
        /// Lexicographic comparison: the comparators are consulted in order and the first non-zero
        /// result decides; if all return zero, the items are equal.
        /// </summary>
        public static Comparison<T> MultiComparison<T>(params Comparison<T>[] comparators)
        {
            return (a, b) =>
            {
                foreach (var comparator in comparators) {
                    var res = comparator(a, b);
                    if (res != 0) return res;
                }
                return 0;
            };
        }

        /// <summary>
        /// Turns null into an empty sequence.
        /// </summary>
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> src) {
            return src ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Turns null into a new empty list; otherwise returns a copy.
        /// </summary>
        public static IList<T> ToListAllowNull<T>(this IEnumerable<T> src) {
            return src != null ? src.ToList() : new List<T>();
        }

        /// <summary>
        /// Order-sensitive hash: each step multiplies the running value by 397 and adds the item's
        /// hash, and null or default items add 0. For items x, y the result is (seed * 397 +
        /// hash(x)) * 397 + hash(y). Overflow wraps unless the code is compiled as checked.
        /// </summary>
        public static int SequenceHashCode<T>(this IEnumerable<T> list) {
            if (list == null) return 0;
            // Uses addition and multiplication as a basic hash for a sequence
            return list.Aggregate(0x2D2816FE, (current, item) => current * 397 + (Equals(item,default(T)) ? 0 : item.GetHashCode()));
        }


    }
}
