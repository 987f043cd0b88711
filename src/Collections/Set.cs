/*
 * Dictionary-backed set types. Set keeps a flag per key and marks removals false instead of
 * deleting, so Contents, Count and Contains skip false entries. The counted sets keep an insert
 * count per key, delete the key when the last instance is removed, and enumerate each live key
 * once whatever its count. CountedSetBinarySerializable adds a count-prefixed binary form, and
 * CountedSetWithData stores a value alongside each count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Collections
{
    public class Set<T> : IEnumerable<T>
    {
        Dictionary<T, bool> map = new Dictionary<T, bool>();

        public Set()
        {
        }

        public Set(Set<T> set)
        {
            // Copies the other set's dictionary, including keys flagged as removed.
            map = new Dictionary<T, bool>(set.map);
        }

        public Set(IEnumerable<T> initialVals)
        {
            map = new Dictionary<T, bool>();
            foreach (var val in initialVals)
            {
                // Dictionary.Add throws ArgumentException on a repeated value, unlike Insert,
                // which tolerates duplicates.
                map.Add(val, true);
            }
        }

        /// <summary>
        /// Counts only keys flagged true, scanning the whole map on each call.
        /// </summary>
        public int Count { get { return map.Count(v => v.Value); } }

        public IEnumerable<T> Contents {
            get
            {
                foreach (var val in map)
                {
                    if(val.Value == true)
                        yield return val.Key;
                }
            }
        }

        public void Insert(T arg)
        {
            if (map.ContainsKey(arg))
            {
                // A key removed earlier is revived by setting its flag back to true.
                map[arg] = true;
                return;
            }

            map.Add(arg, true);
        }

        public void Insert(IEnumerable<T> arg)
        {
            foreach (var a in arg)
            {
                Insert(a);
            }
        }

        public void Remove(T arg)
        {
            if (map.ContainsKey(arg))
            {
                // Keys stay in the map flagged false, so removing an absent value does nothing and
                // the map does not shrink until Clear.
                map[arg] = false;
            }
        }

        public void Remove(IEnumerable<T> arg)
        {
            foreach (var a in arg)
            {
                Remove(a);
            }
        }

        public bool Contains(T arg)
        {
            return map.ContainsKey(arg) && map[arg];
        }

        public void Clear()
        {
            map.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Contents.GetEnumerator();
        }
    }

    public static class SetExtensions
    {
        public static void InsertRange<T>(this Set<T> set, IEnumerable<T> values)
        {
            // A null sequence is ignored here.
            if (values == null) return;
            foreach (var v in values)
                set.Insert(v);
        }
    }

    public class CountedSet<T> : IEnumerable<T>
    {
        Dictionary<T, int> map = new Dictionary<T, int>();

        public IEnumerable<T> Contents
        {
            get
            {
                foreach (var val in map)
                {
                    if (val.Value > 0)
                        yield return val.Key;
                }
            }
        }

        //Returns true if the thing being inserted becomes live
        public bool Insert(T arg)
        {
            // Example: inserting x twice returns true then false; the existing-key branch returns
            // true only if the stored count was zero.
            if (map.ContainsKey(arg))
            {
                map[arg] = map[arg] + 1;
                return map[arg] == 1;
            }

            map.Add(arg, 1);
            return true;
        }

        //Returns true if the thing being removed removes the last instance of it.
        public bool Remove(T arg)
        {
            // Continuing, the first Remove of x drops its count to 1 and returns false, the second
            // deletes the key and returns true; removing an absent value returns false.
            if (map.ContainsKey(arg))
            {
                if (map[arg] == 1)
                {
                    map.Remove(arg);
                    return true;
                }

                map[arg] = map[arg] - 1;
            }

            return false;
        }

        public bool Contains(T arg)
        {
            return map.ContainsKey(arg) && map[arg] > 0;
        }

        public void Clear()
        {
            map.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates keys once each regardless of count; keys are deleted at zero, so these
            // match Contents.
            return map.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

    public class CountedSetBinarySerializable<T> : Net.IBinaryStreamSerializable, IEnumerable<T> where T : Net.IBinaryStreamSerializable, new()
    {
        Dictionary<T, int> map = new Dictionary<T, int>();

        public IEnumerable<T> Contents
        {
            get
            {
                foreach (var val in map)
                {
                    if (val.Value > 0)
                        yield return val.Key;
                }
            }
        }

        /// <summary>
        /// Same counting as CountedSet without reporting transitions.
        /// </summary>
        public void Insert(T arg)
        {
            if (map.ContainsKey(arg))
            {
                map[arg] = map[arg] + 1;
                return;
            }

            map.Add(arg, 1);
        }

        public void Remove(T arg)
        {
            if (map.ContainsKey(arg))
            {
                if (map[arg] == 1)
                {
                    map.Remove(arg);
                    return;
                }

                map[arg] = map[arg] - 1;
            }
        }

        public bool Contains(T arg)
        {
            return map.ContainsKey(arg) && map[arg] > 0;
        }

        public void Clear()
        {
            map.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // After Read, stored counts come straight from the stream, so keys with zero or
            // negative counts are enumerated here though Contents skips them.
            return map.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Write(Net.IBinaryWriter writer)
        {
            // Layout: the entry count, then for each entry the key's own serialized form followed
            // by its count, matching the ReadInt32 calls in Read.
            writer.Write(map.Count);
            foreach (var entry in map)
            {
                entry.Key.Write(writer);                
                writer.Write(entry.Value);
            }
        }

        public void Read(Net.IBinaryReader reader)
        {
            // Replaces any current contents; a key repeated in the stream makes Dictionary.Add
            // throw.
            map = new Dictionary<T, int>();
            int numEntries = reader.ReadInt32();
            for (int j = 0; j < numEntries; j++)
            {
                var key = new T();
                key.Read(reader);
                var count = reader.ReadInt32();
                map.Add(key, count);
            }
        }
    }

    public class CountedSetWithData<T, V> : IEnumerable<T>
    {
        /// <summary>
        /// Pair is a class, so map[arg].A and .B below change the stored entry in place.
        /// </summary>
        Dictionary<T, Pair<int, V>> map = new Dictionary<T, Pair<int, V>>();

        public IEnumerable<Pair<T, V>> Contents
        {
            get
            {
                foreach (var val in map)
                {
                    if (val.Value.A > 0)
                        yield return new Pair<T, V>(val.Key, val.Value.B);
                }
            }
        }

        /// <summary>
        /// Number of distinct keys, not the sum of their counts.
        /// </summary>
        public int Count { get { return map.Count;}}

        //Returns true if the thing being inserted becomes live
        public bool Insert(T arg, V data)
        {
            if (map.ContainsKey(arg))
            {
                // A repeat insert only bumps the count and keeps the data from the first insert;
                // it returns false, so true means the key was new.
                map[arg].A = map[arg].A + 1;
                return false;
            }

            map.Add(arg, new Pair<int, V>(1, data));
            return true;
        }

        public bool InsertAndOverride(T arg, V data)
        {
            if (map.ContainsKey(arg))
            {
                map[arg].A = map[arg].A + 1;
                // Same as Insert but the newest data replaces the stored value.
                map[arg].B = data;
                return false;
            }

            map.Add(arg, new Pair<int, V>(1, data));
            return true;
        }

        //Returns true if the thing being removed removes the last instance of it.
        public bool Remove(T arg, out V removedData)
        {
            // removedData is set only when the last instance goes; a partial removal or an absent
            // key leaves it as default.
            removedData = default(V);

            if (map.ContainsKey(arg))
            {
                if (map[arg].A == 1)
                {
                    removedData = map[arg].B;
                    map.Remove(arg);
                    return true;
                }

                map[arg].A = map[arg].A - 1;
            }

            return false;
        }

        public bool Contains(T arg)
        {
            return map.ContainsKey(arg) && map[arg].A > 0;
        }

        public void Clear()
        {
            map.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return map.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
