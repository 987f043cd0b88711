using System;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Result is the union of the sources. For a key that several sources hold, the earliest
    /// source's value is shown; when that source drops the key, the next holder's value shows.
    /// </summary>
    public class NotifyDictionaryCombiner<K, V> : IDisposable
    {
        private readonly IReadonlyNotifyDictionary<K, V>[] sources;

        public IReadonlyNotifyDictionary<K, V> Result => dest;

        private NotifyDictionary<K, V> dest = new NotifyDictionary<K, V>();

        // One handler per source, kept so that Dispose can detach them.
        private readonly Action<K, V>[] addedHandlers;
        private readonly Action<K, V>[] removedHandlers;
        private readonly Action<K, V, V>[] changedHandlers;

        public NotifyDictionaryCombiner(params IReadonlyNotifyDictionary<K, V>[] sources)
        {
            this.sources = sources;

            addedHandlers = new Action<K, V>[sources.Length];
            removedHandlers = new Action<K, V>[sources.Length];
            changedHandlers = new Action<K, V, V>[sources.Length];

            for (int i = 0; i < sources.Length; i++)
            {
                var index = i;
                addedHandlers[i] = (key, val) => SrcOnItemAddedEvent(index, key, val);
                removedHandlers[i] = (key, val) => SrcOnItemRemovedEvent(index, key);
                changedHandlers[i] = (key, val, old) => SrcOnItemAddedEvent(index, key, val);

                sources[i].ItemAddedEvent += addedHandlers[i];
                sources[i].ItemRemovedEvent += removedHandlers[i];
                sources[i].ItemChangedEvent += changedHandlers[i];
            }

            //warm up, earliest source first
            foreach (var source in sources)
            foreach (var kvp in source)
            {
                if (!dest.ContainsKey(kvp.Key))
                    dest[kvp.Key] = kvp.Value;
            }
        }

        private bool HeldBefore(int index, K key)
        {
            for (int i = 0; i < index; i++)
            {
                if (sources[i].ContainsKey(key))
                    return true;
            }

            return false;
        }

        // An add and a change are handled alike: the value shows unless an earlier source holds the key.
        private void SrcOnItemAddedEvent(int index, K key, V val)
        {
            if (!HeldBefore(index, key))
                dest[key] = val;
        }

        private void SrcOnItemRemovedEvent(int index, K key)
        {
            if (HeldBefore(index, key))
                return;

            for (int i = index + 1; i < sources.Length; i++)
            {
                if (sources[i].TryGetValue(key, out var next))
                {
                    dest[key] = next;
                    return;
                }
            }

            if (dest.ContainsKey(key))
                dest.Remove(key);
        }

        public void Dispose()
        {
            for (int i = 0; i < sources.Length; i++)
            {
                sources[i].ItemAddedEvent -= addedHandlers[i];
                sources[i].ItemRemovedEvent -= removedHandlers[i];
                sources[i].ItemChangedEvent -= changedHandlers[i];
            }
        }
    }
}
