/*
 * Keeps a filtered copy of a source list in which an item appears only if every registered
 * predicate accepts it, in the same relative order as the source. Single source events are applied
 * one at a time, placing an accepted item right after the nearest earlier source item that also
 * passes. Adding or removing a predicate rebuilds the whole view through ReFilterList. Dispose
 * detaches from both the source and the predicate list.
 */
using System;

namespace Velletra.Base.Settings
{
    public class NotifyListFilterer<T> : IDisposable
    {
        private IReadonlyNotifyList<T> srcList;

        private NotifyList<T> destList = new NotifyList<T>();
        public IReadonlyNotifyList<T> Result => destList;


        /// <summary>
        /// Predicates are kept in a notify list so that AddFilter and RemoveFilter trigger a
        /// rebuild through its events.
        /// </summary>
        private NotifyList<Func<T, bool>> filters = new NotifyList<Func<T, bool>>();


        public NotifyListFilterer(IReadonlyNotifyList<T> src)
        {
            srcList = src;
            srcList.ItemAddedEvent += SrcOnItemAddedEvent;
            srcList.ItemRemovedEvent += SrcOnItemRemovedEvent;
            srcList.ItemIndexChangedEvent += SrcListOnItemIndexChangedEvent;
            srcList.ItemChangingEvent += SrcListOnItemChangingEvent;

            filters.ItemAddedEvent += FiltersOnItemAddedEvent;
            filters.ItemRemovedEvent += FiltersOnItemRemovedEvent;

            ReFilterList();
        }

        public void AddFilter(Func<T, bool> filter)
        {
            filters.Add(filter);
        }

        public void RemoveFilter(Func<T, bool> filter)
        {
            filters.Remove(filter);
        }

        private void FiltersOnItemRemovedEvent(IReadonlyNotifyList<Func<T, bool>> list, Func<T, bool> item)
        {
            ReFilterList();
        }

        private void FiltersOnItemAddedEvent(IReadonlyNotifyList<Func<T, bool>> list, Func<T, bool> item, int index)
        {
            ReFilterList();
        }

        private void SrcListOnItemChangingEvent(IReadonlyNotifyList<T> list, T replacement, T prev, int index)
        {
            // A replacement is handled as a removal of the old item followed by a filtered insert
            // at the position the source index maps to.
            if (destList.Contains(prev)) destList.Remove(prev);
            if (ItemValid(replacement))
            {
                destList.Insert(GetDestInsertIndex(replacement, index), replacement);
            }
        }

        private void SrcListOnItemIndexChangedEvent(IReadonlyNotifyList<T> list, T item, int prevIndex, int index)
        {
            var destIndex = GetDestInsertIndex(item, index);
            destList.SetIndex(item, destIndex);
        }

        private void SrcOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
        {
            if (ItemValid(item))
            {
                destList.Insert(GetDestInsertIndex(item, index), item);
            }
        }

        private void SrcOnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
        {
            if (destList.Contains(item)) destList.Remove(item);
        }

        private bool ItemValid(T item)
        {
            var isValid = true;

            //Having no filters is effectively "all valid"
            foreach (var filter in filters)
            {
                if (filter(item)) continue;

                isValid = false;
                break;
            }
            
            return isValid;
        }

        /// <summary>
        /// Walks backward from the source index to the first earlier item that passes, and places
        /// the new item just after it in the view. For example, with source [a, b, c] where only a
        /// passes, an item arriving at source index 3 skips c and b, finds a at view index 0, and
        /// gets 1.
        /// </summary>
        private int GetDestInsertIndex(T item, int srcListIndex)
        {
            var prevItem = default(T);

            var prevValid = false;
            for (int i = srcListIndex - 1; i >= 0; i--)
            {
                if (ItemValid(srcList[i]))
                {
                    prevItem = srcList[i];
                    prevValid = true;
                    break;
                }
            }

            //No prev valid indicies
            if (!prevValid) return 0;
            return destList.IndexOf(prevItem) + 1;
        }

        /// <summary>
        /// Rebuilds in two passes. First it removes view entries that are no longer accepted,
        /// scanning from the end so removals do not shift unvisited indices. Then it adds missing
        /// items and moves each into its position in shouldShow order.
        /// </summary>
        private void ReFilterList()
        {
            //Add back items that should show up that don't
            var shouldShow = new System.Collections.Generic.List<T>();

            foreach (var item in srcList)
            {
                if (ItemValid(item)) shouldShow.Add(item);
            }

            //Remove filtered items
            for (var i = destList.Count - 1; i >= 0; i--)
            {
                if (!shouldShow.Contains(destList[i])) destList.RemoveAt(i);
            }

            for (var i = 0; i < shouldShow.Count; i++)
            {
                if (!destList.Contains(shouldShow[i])) destList.Add(shouldShow[i]);

                if (destList.IndexOf(shouldShow[i]) != i) destList.SetIndex(shouldShow[i], i);
            }
        }

        public void Dispose()
        {
            srcList.ItemAddedEvent -= SrcOnItemAddedEvent;
            srcList.ItemRemovedEvent -= SrcOnItemRemovedEvent;
            srcList.ItemIndexChangedEvent -= SrcListOnItemIndexChangedEvent;
            srcList.ItemChangingEvent -= SrcListOnItemChangingEvent;

            filters.ItemAddedEvent -= FiltersOnItemAddedEvent;
            filters.ItemRemovedEvent -= FiltersOnItemRemovedEvent;
        }
    }
}
