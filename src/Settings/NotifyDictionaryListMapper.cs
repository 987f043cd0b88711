/*
 * Projects each entry of a notifying dictionary into an object and keeps those objects in a
 * notifying list ordered by a comparison, updating the list as the source raises add, remove and
 * change events. produced records which object was made for each key, so a removal takes exactly
 * that object out of the list by reference. A change is handled as removal of the old object
 * followed by mapping and sorted insertion of the new value. ReplaceSource swaps the dictionary
 * being followed, and Resort rebuilds the list when the ordering itself must be reapplied.
 */
using System;
using System.Collections.Generic;
using Velletra.Base.Collections;

namespace Velletra.Base.Settings
{
    public class NotifyDictionaryListMapper<K, Ti, To> : IDisposable where To : class
    {
        IReadonlyNotifyDictionary<K, Ti> src;
        NotifyList<To> dest;

        Func<K, Ti, To> mapper;
        Comparison<To> comparator;

        Dictionary<K, To> produced = new Dictionary<K, To>();

        public IReadonlyNotifyList<To> Result { get { return dest; } }

        public NotifyDictionaryListMapper(IReadonlyNotifyDictionary<K, Ti> src, Func<K, Ti, To> mapper, Comparison<To> sortComparator)
            : this(src, new NotifyList<To>(), mapper, sortComparator) { }

        public NotifyDictionaryListMapper(IReadonlyNotifyDictionary<K, Ti> src, NotifyList<To> dst, Func<K, Ti, To> mapper, Comparison<To> sortComparator)
        {
            this.mapper = mapper;
            comparator = sortComparator;

            this.src = src;
            dest = dst;

            // Existing entries are inserted before subscribing, through the same handler used for
            // later additions.
            foreach (var element in this.src)
            {
                SrcOnItemAddedEvent(element.Key, element.Value);
            }

            this.src.ItemAddedEvent += SrcOnItemAddedEvent;
            this.src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            this.src.ItemChangedEvent += SrcOnItemChangedEvent;
        }

        private void SrcOnItemAddedEvent(K key, Ti val)
        {
            var mapped = mapper(key, val);
            // Throws on a key that already has a mapped object, so each key contributes at most
            // one list item.
            produced.Add(key, mapped);
            dest.AddSorted(mapped, comparator);
        }

        private void SrcOnItemRemovedEvent(K key, Ti val)
        {
            if (produced.TryGetValue(key, out To mapped))
            {
                produced.Remove(key);
                dest.Remove(mapped);
            }
        }

        private void SrcOnItemChangedEvent(K key, Ti val, Ti old)
        {
            SrcOnItemRemovedEvent(key, old);
            SrcOnItemAddedEvent(key, val);
        }

        public void Dispose()
        {
            src.ItemAddedEvent -= SrcOnItemAddedEvent;
            src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            src.ItemChangedEvent -= SrcOnItemChangedEvent;
            produced.Clear();
        }

        public void ReplaceSource(IReadonlyNotifyDictionary<K, Ti> src)
        {
            // Takes the old source's objects out of the list before unsubscribing, so afterwards
            // only entries of the new source are added.
            foreach (var element in this.src)
            {
                SrcOnItemRemovedEvent(element.Key, element.Value);
            }

            this.src.ItemAddedEvent -= SrcOnItemAddedEvent;
            this.src.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            this.src.ItemChangedEvent -= SrcOnItemChangedEvent;
            produced.Clear();

            this.src = src;

            foreach (var element in this.src)
            {
                SrcOnItemAddedEvent(element.Key, element.Value);
            }

            this.src.ItemAddedEvent += SrcOnItemAddedEvent;
            this.src.ItemRemovedEvent += SrcOnItemRemovedEvent;
            this.src.ItemChangedEvent += SrcOnItemChangedEvent;
        }

        public void Resort()
        {
            // Clearing and re-adding each entry through AddSorted reorders the list by the
            // comparator; the mapper is called again for every entry.
            dest.Clear();
            produced.Clear();

            foreach (var element in src)
            {
                SrcOnItemAddedEvent(element.Key, element.Value);
            }
        }
    }

    public static class NotifyDictionaryListMapperExtensions
    {
        public static IReadonlyNotifyList<To> ToNotifyList<K, Ti, To>(this IReadonlyNotifyDictionary<K, Ti> dict, Func<K, Ti, To> mapper,
            Comparison<To> sortComparator) where To : class
        {
            return new NotifyDictionaryListMapper<K, Ti, To>(dict, mapper, sortComparator).Result;
        }
    }
}
