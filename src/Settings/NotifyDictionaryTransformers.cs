/*
 * Builds derived notifying dictionaries that stay in step with a source dictionary through its
 * added, removed and changed events. Each class subscribes in its constructor, copies existing
 * entries as a warm-up, writes into a private NotifyDictionary exposed as Result, and unsubscribes
 * in Dispose. The variants differ in what they write: a straight copy, a per-entry conversion, a
 * conversion that drops null results, and dynamic versions whose bindingMapper returns disposable
 * hooks that can ask for an entry to be re-converted. The many-output mapper also tracks which
 * source keys claim each output key, so the first claimant's value is shown and passes on when it
 * leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Mirrors a source dictionary unchanged, and can switch to another source while Result stays
    /// the same dictionary instance.
    /// </summary>
    public class NotifyDictionarySource<K, T> : IDisposable
    {
        private IReadonlyNotifyDictionary<K, T> src;
        public IReadonlyNotifyDictionary<K, T> Result => dest;

        private NotifyDictionary<K, T> dest = new NotifyDictionary<K, T>();

        public NotifyDictionarySource(IReadonlyNotifyDictionary<K, T> src)
        {
            this.src = src;

            // Handlers are attached before the warm-up copy; both paths write by indexer, so an
            // entry seen twice just overwrites itself.
            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            //warm up
            foreach (var kvp in src)
                dest[kvp.Key] = kvp.Value;
        }

        private void SrcOnItemAddedEvent(K key, T val)
        {
            dest[key] = val;
        }

        private void SrcOnItemRemovedEvent(K key, T val)
        {
            dest.Remove(key);
        }

        private void SrcOnItemChangedEvent(K key, T val, T old)
        {
            dest[key] = val;
        }
        
        /// <summary>
        /// The old source is unhooked before dest is cleared and the new one is hooked, so the old
        /// source can no longer write into dest once it has been emptied.
        /// </summary>
        public void ReplaceSource(IReadonlyNotifyDictionary<K, T> src)
        {
            //disconnect src
            this.src.ItemAddedEvent -= SrcOnItemAddedEvent;
            this.src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            this.src.ItemChangedEvent -= SrcOnItemChangedEvent;
            //change source
            this.src = src;
            dest.Clear();
            //reconnect
            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            //warm up
            foreach (var kvp in src)
                dest[kvp.Key] = kvp.Value;
        }

        /// <summary>
        /// Only detaches from the source; dest keeps its last contents.
        /// </summary>
        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;
        }
    }

    /// <summary>
    /// Keeps the source's keys but stores convert(key, value) for each; the converter runs at
    /// warm-up, on every add and on every change.
    /// </summary>
    public class NotifyDictionaryTranslator<K, T1, T2> : IDisposable
    {
        private IReadonlyNotifyDictionary<K, T1> src;
        private Func<K, T1, T2> convert;
        public IReadonlyNotifyDictionary<K, T2> Result => dest;

        private NotifyDictionary<K, T2> dest = new NotifyDictionary<K, T2>();

        public NotifyDictionaryTranslator(IReadonlyNotifyDictionary<K, T1> src, Func<K, T1, T2> convert)
        {
            this.src = src;
            this.convert = convert;

            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            //warm up
            foreach (var kvp in src)
                dest[kvp.Key] = convert(kvp.Key, kvp.Value);
        }

        private void SrcOnItemAddedEvent(K key, T1 val)
        {
            dest[key] = convert(key, val);
        }

        private void SrcOnItemRemovedEvent(K key, T1 val)
        {
            dest.Remove(key);
        }

        private void SrcOnItemChangedEvent(K key, T1 val, T1 old)
        {
            dest[key] = convert(key, val);
        }

        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;
        }
    }

    /// <summary>
    /// Like the translator, but a null conversion means the entry is left out of Result; T2 is
    /// constrained to a reference type so null can serve as that signal.
    /// </summary>
    public class NotifyDictionaryTranslatorAndFilterer<K, T1, T2> : IDisposable where T2 : class
    {
        private IReadonlyNotifyDictionary<K, T1> src;
        private Func<K, T1, T2> convert;
        public IReadonlyNotifyDictionary<K, T2> Result => dest;

        private NotifyDictionary<K, T2> dest = new NotifyDictionary<K, T2>();

        public NotifyDictionaryTranslatorAndFilterer(IReadonlyNotifyDictionary<K, T1> src, Func<K, T1, T2> convert)
        {
            this.src = src;
            this.convert = convert;

            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            //warm up
            foreach (var kvp in src)
            {
                var val = convert(kvp.Key, kvp.Value);
                if (val != null)
                    dest[kvp.Key] = val;
            }
        }

        private void SrcOnItemAddedEvent(K key, T1 val)
        {
            var translated = convert(key, val);
            // A null conversion on add leaves no entry at all.
            if (translated != null) dest[key] = translated;
        }

        private void SrcOnItemRemovedEvent(K key, T1 val)
        {
            // The key may be absent because its conversion was null, so presence is checked before
            // removing.
            if (dest.ContainsKey(key))
                dest.Remove(key);
        }

        /// <summary>
        /// A change that now converts to null removes any previously visible entry. Example: a
        /// value that converted to an object and then changes to one converting to null leaves
        /// Result without that key.
        /// </summary>
        private void SrcOnItemChangedEvent(K key, T1 val, T1 old)
        {
            var translated = convert(key, val);
            if (translated != null)
            {
                dest[key] = translated;
            }
            else
            {
                if (dest.ContainsKey(key))
                    dest.Remove(key);
            }
        }

        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;
        }
    }
    
    /// <summary>Maps a dictionary, supporting 1-to-many converter for each entry, and overwatch support for everything</summary>
    /// <typeparam name="K1">Source Key</typeparam>
    /// <typeparam name="K2">Final Key</typeparam>
    /// <typeparam name="T1">Source Value</typeparam>
    /// <typeparam name="T2">Final Value</typeparam>
    public class NotifyDictionaryMapperManyDynamic<K1, K2, T1, T2> : IDisposable where T2 : class
    {
        private IReadonlyNotifyDictionary<K1, T1> src;
        private Func<K1, T1, IEnumerable<KeyValuePair<K2, T2>>> convert;
        public IReadonlyNotifyDictionary<K2, T2> Result => dest;

        private NotifyDictionary<K2, T2> dest = new NotifyDictionary<K2, T2>();

        /// <summary>
        /// Given a key, its value and a callback, returns hooks to dispose later; invoking the
        /// callback has the entry re-converted from the source's current value.
        /// </summary>
        private readonly Func<K1, T1, Action, IEnumerable<IDisposable>> bindingMapper;

        /// <summary>
        /// Hooks per source key; a key is present only when the mapper's list came back non-null,
        /// and LiveBindingChanged ignores callbacks for keys missing here.
        /// </summary>
        private Dictionary<K1, List<IDisposable>> liveBindingHooks = new Dictionary<K1, List<IDisposable>>();

        /// <summary>
        /// Last conversion result per source key; it is used to diff on change, to undo claims on
        /// removal, and to read a fallback claimant's value.
        /// </summary>
        private Dictionary<K1, MappedEntryRecord> liveEntryMapping = new Dictionary<K1, MappedEntryRecord>();

        /// <summary>
        /// For each output key, the source keys claiming it, in claim order; the first is the owner
        /// whose value dest shows. Example: A gives {x:1}, then B gives {x:2}, so the list is [A,
        /// B] and dest[x] stays 1; removing A leaves [B] and dest[x] becomes 2.
        /// </summary>
        private Dictionary<K2, List<K1>> reverseMap = new Dictionary<K2, List<K1>>();
        /// <summary>
        /// Holds one source entry's value and the full list of output pairs it produced.
        /// </summary>
        private class MappedEntryRecord
        {
            public K1 k1;
            public T1 src;
            public List<KeyValuePair<K2, T2>> dsts;
        }
        
        public NotifyDictionaryMapperManyDynamic(IReadonlyNotifyDictionary<K1, T1> src, Func<K1, T1, IEnumerable<KeyValuePair<K2, T2>>> convert, Func<K1, T1, Action, IEnumerable<IDisposable>> bindingMapper)
        {
            this.src = src;
            this.convert = convert;
            this.bindingMapper = bindingMapper;

            // The warm-up below goes through the add handler, so existing entries get binding
            // hooks and claims exactly as later additions do.
            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            //warm up
            foreach (var kvp in src)
                SrcOnItemAddedEvent(kvp.Key, kvp.Value);
        }

        private void SrcOnItemAddedEvent(K1 key, T1 val)
        {
            /*
                For the "add" case, we need to consider the case where strings added in multiple cells,
                but the underlying effects need to only merge
             */
            Action bindingChanged = () => LiveBindingChanged(key);
            
            // The callback captures only the key, so LiveBindingChanged re-reads the current
            // source value when it fires; hooks are stored even when the conversion below is null.
            var liveBindings = bindingMapper(key, val, bindingChanged).ToListOrNullIfEmpty();
            if (liveBindings != null)
                liveBindingHooks[key] = liveBindings;
            
            var converted = convert(key, val);
            // A null conversion stores no record, so the key contributes nothing until a later
            // change; an empty sequence stores a record with no outputs.
            if (converted != null)
            {
                var record = liveEntryMapping[key] = new MappedEntryRecord()
                {
                    k1 = key,
                    src = val,
                    dsts = converted.ToList()
                };

                //handle dest mapping
                foreach (var dv in record.dsts)
                {
                    // An output key that is already claimed gains this key as a later claimant
                    // without overwriting dest, so the first claimant's value stays visible.
                    if (reverseMap.TryGetValue(dv.Key, out var revList))
                    {
                        revList.Add(key); //merge additional string with existing dest
                    }
                    else
                    {
                        reverseMap.Add(dv.Key, new List<K1>() { key });
                        dest[dv.Key] = dv.Value;
                    }
                }
            }
        }
        
        /// <summary>
        /// A callback does nothing when the key has no stored hooks, and nothing when the source no
        /// longer holds the key, which leaves cleanup to the removed handler.
        /// </summary>
        private void LiveBindingChanged(K1 key)
        {
            if (!liveBindingHooks.ContainsKey(key))
                return;
            
            if (src.ContainsKey(key)) //if key is going away... we'll handle it in removed operation
                Handle_ItemChanged(key, src[key]);
        }

        private void SrcOnItemChangedEvent(K1 key, T1 val, T1 old)
        {
            // Old hooks are disposed and dropped before the binding mapper builds new ones for the
            // new value.
            if (liveBindingHooks.ContainsKey(key))
            {
                foreach (var disposable in liveBindingHooks[key])
                    disposable?.Dispose();
                liveBindingHooks.Remove(key);
            }
            
            Action bindingChanged = () => LiveBindingChanged(key);
            
            var liveBindings = bindingMapper(key, val, bindingChanged).ToListOrNullIfEmpty();
            if (liveBindings != null)
                liveBindingHooks[key] = liveBindings;
            
            Handle_ItemChanged(key, val);
        }

        /// <summary>
        /// Recomputes one entry's outputs and reconciles them with its previous record and the
        /// claim lists. A non-empty result either diffs against the old record or, when there is no
        /// record, claims like an add. A null or empty result falls through to the removal path at
        /// the end.
        /// </summary>
        private void Handle_ItemChanged(K1 key, T1 val)
        {
            var converted = convert(key, val);
            if (converted != null)
            {
                var convertedCols = converted.ToList();
                
                if (convertedCols.Count > 0)
                {
                    if (liveEntryMapping.TryGetValue(key, out var oldEntries))
                    {
                        // Output keys still to handle; keys also in the old record are removed as
                        // they are processed, which leaves only net-new keys for the add loop.
                        Set<K2> newKeys = new Set<K2>(convertedCols.Select(dv => dv.Key));
                        
                        //find out where the differences between the old and new dsts are concentrated
                        foreach (var olddv in oldEntries.dsts)
                        {
                            //present in new, still present in output
                            if (newKeys.Contains(olddv.Key))
                            {
                                //need to check value to see if present in old AND this key's owner
                                if (reverseMap.TryGetValue(olddv.Key, out var old_rev) && Equals(old_rev.FirstOrDefault(), key))
                                {
                                    // Only the owner writes its value, so a later claimant that
                                    // keeps the key changes nothing visible; if one result repeats
                                    // an output key, its first pair wins.
                                    var newdv = convertedCols.FirstOrDefault(dv => dv.Key.Equals(olddv.Key));
                                    dest[olddv.Key] = newdv.Value;
                                }
                                
                                newKeys.Remove(olddv.Key);
                            }
                            //a dest is present in the old, not in the new, its gone...
                            else if (reverseMap.TryGetValue(olddv.Key, out var old_rev))
                            {
                                // Ownership is read before removal because removing this key moves
                                // the next claimant to the front.
                                var oldrevFirstKey = Equals(old_rev.FirstOrDefault(), key); //is this key the owner of the old dest?
                                
                                old_rev.Remove(key);
                                
                                //nobody is claiming this value now... its gone, too...
                                if (old_rev.Count == 0)
                                {
                                    reverseMap.Remove(olddv.Key);
                                    dest.Remove(olddv.Key);
                                }
                                else if(oldrevFirstKey) //last claimant was us, lets falldown
                                {
                                    //last guy will take the prize
                                    var finalOwnerKey = old_rev.First();

                                    // brute force finder, check live mappings each time (uck)
                                    var falldownDest = liveEntryMapping[finalOwnerKey].dsts.FirstOrDefault(x => x.Key.Equals(olddv.Key));
                                    // The new owner's value comes from its stored record, so it
                                    // reflects that entry's last conversion.
                                    dest[olddv.Key] = falldownDest.Value;// e.g. last owner value => dest overlay, "give the key to the next guy"
                                }
                                // else:
                                // trailing whiffs of key-values present in all previous assignments, but this one ok
                            }
                        }
                        
                        //any keys left are the net-new ones we need to add, go ahead and do them now:
                        foreach (var k2ToAdd in newKeys)
                        {
                            // A key already claimed by others only gains this key as a later
                            // claimant; dest keeps the owner's value.
                            if (reverseMap.TryGetValue(k2ToAdd, out var revList))
                            {
                                //two values that were previously in dst, but in different cells, now merged
                                revList.Add(key); // merge additional string with existing dest
                            }
                            else
                            {
                                //first owner for this dest value!
                                reverseMap.Add(k2ToAdd, new List<K1>() { key });
                                dest[k2ToAdd] = convertedCols.FirstOrDefault(x => x.Key.Equals(k2ToAdd)).Value;
                            }
                        }

                        // The record's outputs are replaced only after the diff, because the loops
                        // above read the old list.
                        oldEntries.dsts = convertedCols;
                        return;
                    }
                    else //no old entry, make a new one
                    {
                        //record new entry
                        liveEntryMapping[key] = new MappedEntryRecord()
                        {
                            k1 = key,
                            src = val,
                            dsts = convertedCols
                        };

                        //learn and update all dst values
                        foreach (var dv in convertedCols)
                        {
                            if (reverseMap.TryGetValue(dv.Key, out var revList))
                            {
                                revList.Add(key); // merge additional string with existing dest
                            }
                            else
                            {
                                reverseMap.Add(dv.Key, new List<K1>() { key });
                                dest[dv.Key] = dv.Value;
                            }
                        }
                    }
                    //we did something above...
                    return;
                }

            }
            //something removed a pattern match from a string, handle it as a "remove"
            if (liveEntryMapping.TryGetValue(key, out var ledst))
            {
                // Each claimed output is released: a key with no claimants left leaves dest, and
                // an owner's key passes to the next claimant, as in the removed handler.
                foreach (var dv in ledst.dsts)
                {
                    if (reverseMap.TryGetValue(dv.Key, out var revList))
                    {
                        var thisWasTheFirstKey = Equals(revList.FirstOrDefault(), key);
                        
                        revList.Remove(key);
                        if (revList.Count == 0)
                        {
                            reverseMap.Remove(dv.Key);
                            dest.Remove(dv.Key);
                        }
                        else if (thisWasTheFirstKey)
                        {
                            //last guy will take the prize
                            var fallbackKey = revList.First();
                            var ldv = liveEntryMapping[fallbackKey].dsts.FirstOrDefault(x => x.Key.Equals(dv.Key));
                            dest[dv.Key] = ldv.Value;// e.g. last entry value => dest overlay, "give the key to the next guy"
                        }
                        // else:
                        // trailing whiffs of key-values present in all previous assignments, but this one ok
                    }
                }
                
                // Once the record is dropped, a later non-empty conversion for this key takes the
                // no-old-entry path.
                liveEntryMapping.Remove(key);
            }
        }
        
        private void SrcOnItemRemovedEvent(K1 key, T1 val)
        {
            // Hooks are removed first, so any later callback for this key fails
            // LiveBindingChanged's guard.
            if (liveBindingHooks.ContainsKey(key))
            {
                foreach (var disposable in liveBindingHooks[key])
                    disposable?.Dispose();
                liveBindingHooks.Remove(key);
            }
            
            if (liveEntryMapping.TryGetValue(key, out var ledst))
            {
                foreach (var dv in ledst.dsts)
                {
                    if (reverseMap.TryGetValue(dv.Key, out var revList))
                    {
                        // Same ownership check and hand-off as the removal path in
                        // Handle_ItemChanged.
                        var thisWasTheFirstKey = Equals(revList.FirstOrDefault(), key);
                        
                        revList.Remove(key);
                        if (revList.Count == 0)
                        {
                            reverseMap.Remove(dv.Key);
                            dest.Remove(dv.Key);
                        }
                        else if (thisWasTheFirstKey)
                        {
                            //last guy will take the prize
                            var fallbackKey = revList.FirstOrDefault();
                            var ledv = liveEntryMapping[fallbackKey].dsts.FirstOrDefault(x => x.Key.Equals(dv.Key));
                            dest[dv.Key] = ledv.Value;// e.g. last entry value => dest overlay, "give the key to the next guy"
                        }
                        // else:
                        // trailing whiffs of key-values present in all previous assignments, but this one ok
                    }
                }

                liveEntryMapping.Remove(key);
            }
        }

        /// <summary>
        /// Besides detaching from the source, disposes every remaining binding hook; dest and the
        /// claim maps keep their contents.
        /// </summary>
        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;

            foreach (var kvp in liveBindingHooks)
            foreach (var disposable in kvp.Value)
                disposable?.Dispose();
            
            liveBindingHooks.Clear();
        }
    }
    
    /// <summary>Maps a dictionary, entry-by-entry, langing bindings to the output using a 1-to-1 keymapping</summary>
    /// <typeparam name="K">Src dictionary key</typeparam>
    /// <typeparam name="T1">Src dictionary val</typeparam>
    /// <typeparam name="T2">Dst dictionary val</typeparam>
    public class NotifyDictionaryTranslatorAndFiltererDynamic<K, T1, T2> : IDisposable where T2 : class
    {
        private IReadonlyNotifyDictionary<K, T1> src;
        private Func<K, T1, T2> convert;

        /// <summary>
        /// Returns the hooks for an entry, with a callback that asks for that entry to be
        /// re-converted, as in the many-output mapper.
        /// </summary>
        private readonly Func<K, T1, Action, IEnumerable<IDisposable>> bindingMapper;

        public IReadonlyNotifyDictionary<K, T2> Result => dest;

        private NotifyDictionary<K, T2> dest = new NotifyDictionary<K, T2>();

        private Dictionary<K, List<IDisposable>> liveBindingHooks = new Dictionary<K, List<IDisposable>>();

        public NotifyDictionaryTranslatorAndFiltererDynamic(IReadonlyNotifyDictionary<K, T1> src,
            Func<K, T1, T2> convert, Func<K, T1, Action, IEnumerable<IDisposable>> bindingMapper)
        {
            this.src = src;
            this.convert = convert;
            this.bindingMapper = bindingMapper;

            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            //warm up
            foreach (var kvp in src)
                SrcOnItemAddedEvent(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Hooks are stored even when the conversion is null, so a later callback can make a
        /// filtered-out entry appear.
        /// </summary>
        private void SrcOnItemAddedEvent(K key, T1 val)
        {
            Action bindingChanged = () => LiveBindingChanged(key);
            
            var liveBindings = bindingMapper(key, val, bindingChanged).ToListOrNullIfEmpty();
            if (liveBindings != null)
                liveBindingHooks[key] = liveBindings;
            
            var translated = convert(key, val);
            if (translated != null)
                dest[key] = translated;
        }
        
        /// <summary>
        /// Re-converts from the source's current value rather than the value the hooks were built
        /// for.
        /// </summary>
        private void LiveBindingChanged(K key)
        {
            if (!liveBindingHooks.ContainsKey(key))
                return;
            
            if (src.ContainsKey(key)) //if key is going away... we'll handle it in removed operation
                Handle_ItemChanged(key, src[key]);
        }

        private void SrcOnItemChangedEvent(K key, T1 val, T1 old)
        {
            if (liveBindingHooks.ContainsKey(key))
            {
                foreach (var disposable in liveBindingHooks[key])
                    disposable?.Dispose();
                liveBindingHooks.Remove(key);
            }
            
            Action bindingChanged = () => LiveBindingChanged(key);
            
            var liveBindings = bindingMapper(key, val, bindingChanged).ToListOrNullIfEmpty();
            if (liveBindings != null)
                liveBindingHooks[key] = liveBindings;
            
            Handle_ItemChanged(key, val);
        }

        /// <summary>
        /// Shared by source changes and binding callbacks: a null result removes any visible entry
        /// and a non-null result overwrites it.
        /// </summary>
        private void Handle_ItemChanged(K key, T1 val)
        {
            var translated = convert(key, val);
            if (translated != null)
            {
                dest[key] = translated;
            }
            else
            {
                if (dest.ContainsKey(key))
                    dest.Remove(key);
            }
        }
        
        /// <summary>
        /// Hooks are disposed before the entry leaves dest, so their callbacks are ignored from
        /// here on.
        /// </summary>
        private void SrcOnItemRemovedEvent(K key, T1 val)
        {
            if (liveBindingHooks.ContainsKey(key))
            {
                foreach (var disposable in liveBindingHooks[key])
                    disposable?.Dispose();
                liveBindingHooks.Remove(key);
            }
            
            if (dest.ContainsKey(key))
                dest.Remove(key);
        }

        /// <summary>
        /// Disposes all remaining hooks as well as detaching; Result keeps its last contents.
        /// </summary>
        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;
            
            foreach (var kvp in liveBindingHooks)
            foreach (var disposable in kvp.Value)
                disposable?.Dispose();
            
            liveBindingHooks.Clear();
        }
    }
}
