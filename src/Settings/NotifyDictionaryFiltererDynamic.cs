using System;
using System.Collections.Generic;
using Velletra.Base.Collections;

namespace Velletra.Base.Settings
{
    /// <summary>Keeps the source entries that pass the filter, re-testing a key when its bindings call back</summary>
    /// <typeparam name="K">Src dictionary key</typeparam>
    /// <typeparam name="V">Src dictionary val</typeparam>
    public class NotifyDictionaryFiltererDynamic<K, V> : IDisposable
    {
        private IReadonlyNotifyDictionary<K, V> src;
        private Func<K, V, bool> filter;

        /// <summary>
        /// Given an entry and a callback, the mapper returns the subscriptions that should call
        /// that callback. They are disposed when the entry changes or leaves the source, or when
        /// this object is disposed.
        /// </summary>
        private readonly Func<K, V, Action, IEnumerable<IDisposable>> bindingMapper;

        public IReadonlyNotifyDictionary<K, V> Result => dest;

        private NotifyDictionary<K, V> dest = new NotifyDictionary<K, V>();

        private Dictionary<K, List<IDisposable>> liveBindingHooks = new Dictionary<K, List<IDisposable>>();

        public NotifyDictionaryFiltererDynamic(IReadonlyNotifyDictionary<K, V> src,
            Func<K, V, bool> filter, Func<K, V, Action, IEnumerable<IDisposable>> bindingMapper)
        {
            this.src = src;
            this.filter = filter;
            this.bindingMapper = bindingMapper;

            src.ItemAddedEvent += SrcOnItemAddedEvent;
            src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            src.ItemChangedEvent += SrcOnItemChangedEvent;

            //warm up
            foreach (var kvp in src)
                SrcOnItemAddedEvent(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Re-tests every source entry against the new filter.
        /// </summary>
        public void ReplaceFilter(Func<K, V, bool> filter)
        {
            // The bindings stay as they are, because the mapper does not see the filter. Only
            // membership is re-tested.
            this.filter = filter;

            foreach (var kvp in src)
                Retest(kvp.Key, kvp.Value);
        }

        private void SrcOnItemAddedEvent(K key, V val)
        {
            // Bind even when the filter rejects the entry, so a later callback can still bring it
            // in.
            Bind(key, val);

            if (filter(key, val))
                dest[key] = val;
        }

        private void Bind(K key, V val)
        {
            // Empty results are not stored, so a key without bindings is absent from
            // liveBindingHooks and its callbacks are ignored.
            var liveBindings = bindingMapper(key, val, () => LiveBindingChanged(key)).ToListOrNullIfEmpty();
            if (liveBindings != null)
                liveBindingHooks[key] = liveBindings;
        }

        private void Unbind(K key)
        {
            if (liveBindingHooks.TryGetValue(key, out var hooks))
            {
                foreach (var disposable in hooks)
                    disposable?.Dispose();
                liveBindingHooks.Remove(key);
            }
        }

        private void LiveBindingChanged(K key)
        {
            // Ignores callbacks for keys whose hooks were unbound or never stored.
            if (!liveBindingHooks.ContainsKey(key))
                return;

            if (src.ContainsKey(key)) //if key is going away... we'll handle it in removed operation
                Retest(key, src[key]);
        }

        private void SrcOnItemChangedEvent(K key, V val, V old)
        {
            // The old hooks were built from the old value, so drop them and bind again for the new
            // value.
            Unbind(key);
            Bind(key, val);

            // Assign even when the key is already shown, so dest raises ItemChanged with the new
            // value.
            if (filter(key, val))
                dest[key] = val;
            else if (dest.ContainsKey(key))
                dest.Remove(key);
        }

        /// <summary>
        /// The value is unchanged here, so a key already shown is left alone and raises no event.
        /// </summary>
        private void Retest(K key, V val)
        {
            bool pass = filter(key, val);
            if (pass && !dest.ContainsKey(key))
                dest[key] = val;
            else if (!pass && dest.ContainsKey(key))
                dest.Remove(key);
        }

        private void SrcOnItemRemovedEvent(K key, V val)
        {
            Unbind(key);

            // The guard covers keys that the filter left out.
            if (dest.ContainsKey(key))
                dest.Remove(key);
        }

        public void Dispose()
        {
            // Disposing does not clear Result; the entries it held stay in place.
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
