/*
 * Splits a notifying source dictionary into sub-dictionaries keyed by the group the grouper
 * function computes for each entry, and keeps that split current by handling the source's add,
 * remove and change events. groupMap remembers the group each key was last placed in, so removals
 * and changes find the old sub-dictionary without calling the grouper on a value that is gone.
 * Groups are created on first use and dropped when their last member leaves. Dispose detaches from
 * the source, after which Result stops following it.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    public class NotifyDictionaryGrouper<K, T, G> : IDisposable
    {
        System.Func<K, T, G> grouper;
        IReadonlyNotifyDictionary<K, T> src;

        /// <summary>
        /// Each value is a NotifyDictionary created here but exposed only as read-only, which is
        /// why the handlers cast it back before adding or removing members.
        /// </summary>
        NotifyDictionary<G, IReadonlyNotifyDictionary<K, T>> dest = new NotifyDictionary<G, IReadonlyNotifyDictionary<K, T>>();

        /// <summary>
        /// Key to the group it was last assigned; the Add calls throw if a key is already present,
        /// so a key must leave before it is placed again.
        /// </summary>
        Dictionary<K, G> groupMap = new Dictionary<K, G>();

        public IReadonlyNotifyDictionary<G, IReadonlyNotifyDictionary<K, T>> Result { get { return dest; } }

        public NotifyDictionaryGrouper(IReadonlyNotifyDictionary<K, T> src, System.Func<K, T, G> grouper)
        {
            this.src = src;
            this.grouper = grouper;

            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            foreach (var elem in src)
            {
                var group = grouper(elem.Key, elem.Value);
                groupMap.Add(elem.Key, group);

                if (!dest.ContainsKey(group))
                {
                    dest[group] = new NotifyDictionary<K, T>();
                }

                ((NotifyDictionary<K, T>)dest[group]).Add(elem);
            }
        }

        private void SrcOnItemAddedEvent(K key, T val)
        {
            var group = grouper(key, val);
            if (!dest.ContainsKey(group))
            {
                dest[group] = new NotifyDictionary<K, T>();
            }

            ((NotifyDictionary<K, T>)dest[group])[key] = val;
            groupMap.Add(key, group);
        }

        private void SrcOnItemChangedEvent(K key, T val, T old)
        {
            var group = grouper(key, val);

            // A key with no recorded group skips this removal step and is simply placed in its new
            // group.
            if (groupMap.TryGetValue(key, out G oldGroup))
            {
                ((NotifyDictionary<K, T>)dest[oldGroup]).Remove(key);

                // Empty groups are dropped so Result never lists a group with no members; a group
                // the key stays in keeps its sub-dictionary.
                if (dest[oldGroup].Count == 0 && !Equals(oldGroup, group))
                {
                    dest.Remove(oldGroup);
                }

                groupMap.Remove(key);
            }

            if (!dest.ContainsKey(group))
            {
                dest[group] = new NotifyDictionary<K, T>();
            }

            ((NotifyDictionary<K, T>)dest[group])[key] = val;

            groupMap.Add(key, group);
        }

        private void SrcOnItemRemovedEvent(K key, T val)
        {
            if (groupMap.TryGetValue(key, out G oldGroup))
            {
                ((NotifyDictionary<K, T>)dest[oldGroup]).Remove(key);

                // Unlike the change handler, the group is dropped whenever it becomes empty, since
                // nothing is re-added here.
                if (dest[oldGroup].Count == 0)
                {
                    dest.Remove(oldGroup);
                }

                groupMap.Remove(key);
            }
        }

        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;
        }
    }
}
