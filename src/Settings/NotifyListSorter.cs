using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Recieves an IReadonlyNotifyList, and via OrderFunc's, sorts it as a NotifyList with reduced result callbacks
    /// </summary>
    public class NotifyListSorter<T> : IDisposable where T:class
    {
        /// <summary>
        /// Keeps Result as the source sorted by the current OrderFunc, or in source order while it
        /// is null.
        /// </summary>
        private IReadonlyNotifyList<T> srcList;

        private NotifyList<T> destList = new NotifyList<T>();
        public IReadonlyNotifyList<T> Result => destList;
        
        private ISetting<OrderFunc<T>> sorter = new Setting<OrderFunc<T>>(null);
        
        public void AssignSorter(OrderFunc<T> srt)
        {
            sorter.Value = srt;
        }
        
        // ReSharper disable once IdentifierTypo
        public NotifyListSorter(IReadonlyNotifyList<T> src, OrderFunc<T> startingSorterFunc = null)
        {
            srcList = src;
            sorter.Value = startingSorterFunc;
            
            destList.AddRange(QuicksortSrcList());
            
            srcList.ItemAddedEvent += ItemAdded;
            srcList.ItemRemovedEvent += ItemRemoved;
            srcList.ItemChangingEvent += SrcListOnItemChangingEvent;
            srcList.ItemIndexChangedEvent += ItemIndexChanged;

            // Hooked after the initial fill, so the first sorter does not trigger a reorder.
            sorter.ChangedEvent += ReOrderList;
        }

        private IEnumerable<T> QuicksortSrcList()
        {
            return sorter.Value == null
                ? srcList
                : srcList.OrderBy(t => t, sorter.Value);
        }

        /// <summary>
        /// A replacement takes its source index while no order is set, else it is re-added in
        /// sorted position.
        /// </summary>
        private void SrcListOnItemChangingEvent(IReadonlyNotifyList<T> list, T replacement, T prev, int i)
        {
            destList.Remove(prev);
            if (sorter.Value == null) destList.Insert(i, replacement);
            else destList.AddSorted(replacement, Cmp());
        }

        private void ItemAdded(IReadonlyNotifyList<T> notifyList, T item, int index)
        {
            if (sorter.Value == null) destList.Insert(index, item);
            else destList.AddSorted(item, Cmp());
        }
        
        private void ItemRemoved(IReadonlyNotifyList<T> notifyList, T item)
        {
            destList.Remove(item);
        }

        /// <summary>
        /// With no order set, a move in the source moves the item to the same index; an order keeps
        /// the view as it is.
        /// </summary>
        private void ItemIndexChanged(IReadonlyNotifyList<T> list, T item, int prevIndex, int index)
        {
            if (sorter.Value == null) destList.SetIndex(item, index);
        }

        private Comparison<T> Cmp()
        {
            // Reads sorter.Value on each compare, so it always uses the latest sorter.
            return (t1, t2) => sorter.Value.Compare(t1, t2);
        }
        
        private void ReOrderList(OrderFunc<T> newFunc, OrderFunc<T> oldFunc)
        {
            ReOrderList();
        }

        /// <summary>
        /// Moves only items that are out of place, cutting down index-change events.
        /// </summary>
        private void ReOrderList()
        {
            var sorted = QuicksortSrcList();
            int i = 0;
            foreach (var item in sorted)
            {
                if (destList.IndexOf(item) != i) destList.SetIndex(item, i);

                i++;
            }
        }

        public void Dispose()
        {
            srcList.ItemAddedEvent -= ItemAdded;
            srcList.ItemRemovedEvent -= ItemRemoved;
            srcList.ItemChangingEvent -= SrcListOnItemChangingEvent;
            srcList.ItemIndexChangedEvent -= ItemIndexChanged;

            sorter.ChangedEvent -= ReOrderList;
        }
    }
}
