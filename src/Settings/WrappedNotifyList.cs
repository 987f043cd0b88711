/*
 * Keeps a writable NotifyList, Vals, in step with a read-only notify list by copying its items at
 * construction and replaying its add, change, move and remove events. Shutdown detaches the
 * handlers; until it is called, the source list's events keep this wrapper reachable.
 */
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Provides a NotifyList wrapper around readonly lists in the settings system for serialization purposes
    /// </summary>
    public class WrappedNotifyList<T>
    {
        private readonly IReadonlyNotifyList<T> oldList;

        public NotifyList<T> Vals = new NotifyList<T>();

        public WrappedNotifyList(IReadonlyNotifyList<T> list)
        {
            oldList = list;

            oldList.ItemAddedEvent += OldListOnItemAddedEvent;
            oldList.ItemChangedEvent += OldListOnItemChangedEvent;
            oldList.ItemIndexChangedEvent += OldListOnItemIndexChangedEvent;
            oldList.ItemRemovedEvent += OldListOnItemRemovedEvent;

            foreach (var v in oldList)
                Vals.Add(v);
        }

        private void OldListOnItemIndexChangedEvent(IReadonlyNotifyList<T> list, T item, int prevIndex, int index)
        {
            // A move is replayed as a removal by value followed by an insertion at the new index.
            Vals.Remove(item);
            Vals.Insert(index, item);
        }

        private void OldListOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
        {
            Vals.Insert(index, item);
        }

        private void OldListOnItemChangedEvent(IReadonlyNotifyList<T> list, int index)
        {
            // The new value is taken from the source list at that index, since the event carries
            // only the index.
            Vals[index] = list[index];
        }

        private void OldListOnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
        {
            // Removal is by value, since this event carries no index.
            Vals.Remove(item);
        }

        public void Shutdown()
        {
            oldList.ItemAddedEvent -= OldListOnItemAddedEvent;
            oldList.ItemChangedEvent -= OldListOnItemChangedEvent;
            oldList.ItemIndexChangedEvent -= OldListOnItemIndexChangedEvent;
            oldList.ItemRemovedEvent -= OldListOnItemRemovedEvent;
        }
    }
}
