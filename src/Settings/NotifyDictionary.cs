/*
 * Wraps a private Dictionary and forwards reads to it. Writes go through Add, Remove or the
 * indexer, so the matching event fires after the change. Add raises ItemAdded, Remove raises
 * ItemRemoved with the old value, and the indexer setter raises ItemChanged or ItemAdded. Clear
 * and the pair Remove route through Remove, so they notify too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Dictionary that raises an event after every add, change and remove.
    /// </summary>
    public class NotifyDictionary<K, V> : IReadonlyNotifyDictionary<K, V>, IDictionary<K, V>
    {
        public event Action<K, V> ItemAddedEvent;
        public event Action<K, V> ItemRemovedEvent;
        public event Action<K, V, V> ItemChangedEvent;

        private Dictionary<K, V> internalDictionary = new Dictionary<K, V>();

        /// <summary>
        /// Enumeration goes to the inner dictionary, so changing this one during a loop throws as
        /// Dictionary does.
        /// </summary>
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return internalDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(K key, V value)
        {
            // Dictionary.Add throws on a duplicate key before the event, so no ItemAdded is raised
            // then.
            internalDictionary.Add(key, value);
            ItemAddedEvent?.Invoke(key, value);
        }

        public void Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(K key)
        {
            // The out parameter returns the old value so ItemRemoved can pass it; a missing key
            // returns false and raises nothing.
            if (!internalDictionary.Remove(key, out var old))
                return false;

            ItemRemovedEvent?.Invoke(key, old);
            return true;
        }

        bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> item)
        {
            // Removes only when both key and value match; a pair whose value differs leaves the
            // entry in place.
            return ((ICollection<KeyValuePair<K, V>>)internalDictionary).Contains(item) && Remove(item.Key);
        }

        /// <summary>
        /// Removes the entries one by one, so each raises its own ItemRemoved.
        /// </summary>
        public void Clear()
        {
            // Keys are copied to a list first, because removing while enumerating the live key
            // collection would throw.
            foreach (var key in internalDictionary.Keys.ToList())
                Remove(key);
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            return ((ICollection<KeyValuePair<K, V>>)internalDictionary).Contains(item);
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<K, V>>)internalDictionary).CopyTo(array, arrayIndex);
        }

        public bool ContainsKey(K key)
        {
            return internalDictionary.ContainsKey(key);
        }

        public bool TryGetValue(K key, out V value)
        {
            return internalDictionary.TryGetValue(key, out value);
        }

        public int Count => internalDictionary.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// Setting a new key raises ItemAdded; setting an existing one raises ItemChanged, even
        /// when the value is the same.
        /// </summary>
        public V this[K key]
        {
            get => internalDictionary[key];
            set
            {
                if (internalDictionary.TryGetValue(key, out var old))
                {
                    internalDictionary[key] = value;
                    ItemChangedEvent?.Invoke(key, value, old);
                }
                else
                {
                    internalDictionary[key] = value;
                    ItemAddedEvent?.Invoke(key, value);
                }
            }
        }

        /// <summary>
        /// Keys and Values hand out the inner dictionary's own collections, which reflect later
        /// changes.
        /// </summary>
        public ICollection<K> Keys => internalDictionary.Keys;

        public ICollection<V> Values => internalDictionary.Values;

        IEnumerable<K> IReadOnlyDictionary<K, V>.Keys => Keys;

        IEnumerable<V> IReadOnlyDictionary<K, V>.Values => Values;
    }
}
