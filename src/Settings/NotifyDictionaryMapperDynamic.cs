/*
 * Maps a notifying dictionary onto a second notifying dictionary with different keys, where
 * convert turns each source entry into an optional key and value and returns null to leave the
 * entry out. Several source keys may convert to the same target key; reverseMap lists them in the
 * order they claimed it, the first one's value is what Result shows, and the next in line is
 * promoted when it leaves or moves. bindingMapper gives each source entry disposable hooks handed
 * a callback that re-runs the conversion for that key from the source's current value. Hooks are
 * rebuilt when the source entry changes and disposed on removal or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Base.Settings
{
    public class NotifyDictionaryMapperDynamic<K1, K2, T1, T2> : IDisposable where T2 : class
    {
        /// <summary>
        /// Current conversion result per source key; dst is kept even while another source key owns
        /// the target slot, so it can be promoted later.
        /// </summary>
        private class MappedEntryRecord
        {
            public K1 k1;
            public K2 k2;
            public T1 src;
            public T2 dst;
        }

        IReadonlyNotifyDictionary<K1, T1> src;
        System.Func<K1, T1, System.Nullable<KeyValuePair<K2, T2>>> convert;
        private readonly Func<K1, T1, Action, IEnumerable<IDisposable>> bindingMapper;

        NotifyDictionary<K2, T2> dest = new NotifyDictionary<K2, T2>();

        /// <summary>
        /// Hooks from bindingMapper per source key; a key appears here only when the returned list
        /// was not null, and LiveBindingChanged ignores keys missing from it.
        /// </summary>
        Dictionary<K1, List<IDisposable>> liveBindingHooks = new Dictionary<K1, List<IDisposable>>();
        Dictionary<K1, MappedEntryRecord> liveEntryMapping = new Dictionary<K1, MappedEntryRecord>();
        /// <summary>
        /// Target key to the source keys converting to it, oldest first; the first element is the
        /// entry whose dst is in dest.
        /// </summary>
        Dictionary<K2, List<K1>> reverseMap = new Dictionary<K2, List<K1>>();

        public IReadonlyNotifyDictionary<K2, T2> Result { get { return dest; } }

        public NotifyDictionaryMapperDynamic(IReadonlyNotifyDictionary<K1, T1> src,
            System.Func<K1, T1, System.Nullable<KeyValuePair<K2, T2>>> convert,
            Func<K1, T1, Action, IEnumerable<IDisposable>> bindingMapper)
        {
            this.src = src;
            this.convert = convert;
            this.bindingMapper = bindingMapper;

            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            foreach (var element in src)
            {
                SrcOnItemAddedEvent(element.Key, element.Value);
            }
        }

        private void SrcOnItemAddedEvent(K1 key, T1 val)
        {
            //Apply binding
            var bindings = bindingMapper(key, val, () => { LiveBindingChanged(key); }).ToListOrNullIfEmpty();
            if (bindings != null)
            {
                liveBindingHooks[key] = bindings;
            }

            // Hooks are stored before converting, so an entry that converts to null keeps them and
            // a later callback can still make it appear.
            var converted = convert(key, val);
            if (converted == null) { return; }

            liveEntryMapping[key] = new MappedEntryRecord()
            {
                k1 = key,
                src = val,
                k2 = converted.Value.Key,
                dst = converted.Value.Value,
            };

            // Example: a and b both convert to target key x. Adding a creates reverseMap[x] = [a]
            // and sets dest[x]; adding b only appends it, giving [a, b], and dest[x] keeps a's
            // value.
            if (reverseMap.TryGetValue(converted.Value.Key, out var list))
            {
                list.Add(key);
                return;
            }

            reverseMap.Add(converted.Value.Key, new List<K1> { key });

            dest[converted.Value.Key] = converted.Value.Value;
        }

        private void LiveBindingChanged(K1 key)
        {
            if (!liveBindingHooks.ContainsKey(key))
                return;

            // Callbacks for keys whose hooks were already removed are ignored; a key still in the
            // source is re-converted from its current value without rebuilding its hooks.
            if (src.ContainsKey(key))
            {
                Handle_ItemChanged(key, src[key]);
            }
        }

        private void SrcOnItemChangedEvent(K1 key, T1 val, T1 old)
        {
            if (liveBindingHooks.ContainsKey(key))
            {
                foreach (var bind in liveBindingHooks[key])
                    bind?.Dispose();

                liveBindingHooks.Remove(key);
            }

            // New hooks are made from the new value before the conversion is redone.
            var bindings = bindingMapper(key, val, () => { LiveBindingChanged(key); }).ToListOrNullIfEmpty();

            if (bindings != null)
            {
                liveBindingHooks[key] = bindings;
            }

            Handle_ItemChanged(key, val);
        }

        private void Handle_ItemChanged(K1 key, T1 val)
        {
            var converted = convert(key, val);

            if (converted != null)
            {
                if (liveEntryMapping.TryGetValue(key, out var oldMapping))
                {
                    // Same target key: the record's value is updated, but dest changes only if
                    // this key is first in line.
                    if (Equals(oldMapping.k2, converted.Value.Key))
                    {
                        oldMapping.dst = converted.Value.Value;

                        if(reverseMap.TryGetValue(converted.Value.Key, out var mapList))
                        {
                            if(Equals(mapList.FirstOrDefault(), key))
                            {
                                dest[converted.Value.Key] = converted.Value.Value;
                            }
                        }
                    }
                    else
                    {
                        // Target key changed: leave the old slot first, dropping it when empty or
                        // promoting the next key if this one owned it, then join the new slot's
                        // list, taking dest only if that slot was unclaimed.
                        if (reverseMap.TryGetValue(oldMapping.k2, out var mapListOld))
                        {
                            var updateTop = Equals(mapListOld.FirstOrDefault(), key);
                            mapListOld.Remove(key);

                            if (mapListOld.Count == 0)
                            {
                                reverseMap.Remove(oldMapping.k2);
                                dest.Remove(oldMapping.k2);
                            }
                            else if (updateTop)
                            {
                                dest[oldMapping.k2] = liveEntryMapping[mapListOld.First()].dst;
                            }
                        }

                        oldMapping.k2 = converted.Value.Key;
                        oldMapping.dst = converted.Value.Value;

                        if (reverseMap.TryGetValue(converted.Value.Key, out var mapListNew))
                        {
                            mapListNew.Add(key);
                            return;
                        }

                        reverseMap.Add(converted.Value.Key, new List<K1> { key });

                        dest[converted.Value.Key] = converted.Value.Value;
                    }
                }
                else
                {
                    // A key with no record, such as one whose earlier conversion was null, is
                    // treated as a fresh addition.
                    liveEntryMapping[key] = new MappedEntryRecord()
                    {
                        k1 = key,
                        src = val,
                        k2 = converted.Value.Key,
                        dst = converted.Value.Value,
                    };

                    if (reverseMap.TryGetValue(converted.Value.Key, out var list))
                    {
                        list.Add(key);
                        return;
                    }

                    reverseMap.Add(converted.Value.Key, new List<K1> { key });

                    dest[converted.Value.Key] = converted.Value.Value;

                    return;
                }
            }
            else
            {
                // Null now: the entry leaves its slot as in a removal, but its hooks stay active.
                if (liveEntryMapping.TryGetValue(key, out var oldMapping))
                {
                    if (reverseMap.TryGetValue(oldMapping.k2, out var mapList))
                    {
                        var updateTop = Equals(mapList.FirstOrDefault(), key);
                        mapList.Remove(key);

                        if (mapList.Count == 0)
                        {
                            reverseMap.Remove(oldMapping.k2);
                            dest.Remove(oldMapping.k2);
                        }
                        else if (updateTop)
                        {
                            dest[oldMapping.k2] = liveEntryMapping[mapList.FirstOrDefault()].dst;
                        }
                    }

                    liveEntryMapping.Remove(key);
                }
            }
        }

        private void SrcOnItemRemovedEvent(K1 key, T1 val)
        {
            if (liveBindingHooks.ContainsKey(key))
            {
                foreach (var bind in liveBindingHooks[key])
                    bind?.Dispose();

                liveBindingHooks.Remove(key);
            }

            if (liveEntryMapping.TryGetValue(key, out var mapping))
            {
                if (reverseMap.TryGetValue(mapping.k2, out var list))
                {
                    // Continuing the example: removing a from [a, b] sets updateTop, leaves [b]
                    // and writes b's dst into dest[x]; removing b afterwards empties the list and
                    // deletes x from dest.
                    var updateTop = Equals(list.FirstOrDefault(), key);
                    list.Remove(key);

                    if (list.Count == 0)
                    {
                        reverseMap.Remove(mapping.k2);
                        dest.Remove(mapping.k2);
                    }
                    else if(updateTop)
                    {
                        dest[mapping.k2] = liveEntryMapping[list.FirstOrDefault()].dst;
                    }
                }

                liveEntryMapping.Remove(key);
            }
        }

        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;
            // Disposes every hook still held; null entries in a hook list are skipped.
            foreach (var blist in liveBindingHooks)
            {
                foreach (var b in blist.Value)
                    b?.Dispose();
            }
            liveBindingHooks.Clear();
        }
    }
}
