/*
 * Mirrors a source notify list into a destination list of converted items, keeping positions
 * aligned with the source. The constructor attaches add, remove, index-change and changing
 * handlers, then converts the existing items in order. A dictionary caches each source item's
 * converted object, so equal source items share one destination object and the converter runs once
 * per distinct key. Dispose detaches the four handlers and leaves both the destination list and
 * the cache as they are.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    public class NotifyListTranslator<T1, T2> : IDisposable where T1 : class where T2 : class 
    {
	    public IReadonlyNotifyList<T2> Result => destList;

		private readonly IReadonlyNotifyList<T1> srcList;
		private readonly NotifyList<T2> destList;
		private readonly Func<T1, T2> converter;

		/// <summary>
		/// Keyed by the source item under default equality, and consulted before every conversion.
		/// </summary>
		private readonly Dictionary<T1, T2> convertedItems = new Dictionary<T1, T2>();

		public NotifyListTranslator(IReadonlyNotifyList<T1> src, NotifyList<T2> destList, Func<T1, T2> convert)
		{
			this.srcList = src;
			this.destList = destList;
			this.converter = convert;

			this.srcList.ItemAddedEvent += this.SrcOnItemAddedEvent;
			this.srcList.ItemRemovedEvent += this.SrcOnItemRemovedEvent;
			this.srcList.ItemIndexChangedEvent += this.SrcListOnItemIndexChangedEvent;
			this.srcList.ItemChangingEvent += this.SrcListOnItemChangingEvent;

			foreach (var i in src)
			{
				if (!convertedItems.ContainsKey(i))
					convertedItems[i] = converter(i);
                // Items are appended, so later Insert and index assignments line up with source
                // indices only when destList starts empty, which the two-argument constructor
                // ensures.
                destList.Add(convertedItems[i]);
            }
		}

		public NotifyListTranslator(IReadonlyNotifyList<T1> src, Func<T1, T2> convert) : this(src, new NotifyList<T2>(), convert)
        {

        }

        private void SrcListOnItemChangingEvent(IReadonlyNotifyList<T1> list, T1 replacement, T1 prev, int i)
		{
            if (!convertedItems.ContainsKey(replacement))
                convertedItems[replacement] = converter(replacement);

			// The replacement takes the converted object at the same index i as the source change.
			destList[i] = convertedItems[replacement];
        }

		private void SrcListOnItemIndexChangedEvent(IReadonlyNotifyList<T1> list, T1 item, int prevIndex, int index)
		{
			// The move happens only for an item that has a cache entry and whose converted object
			// is still present in the destination.
			if (convertedItems.ContainsKey(item) && destList.Contains(convertedItems[item]))
			{
				destList.SetIndex(convertedItems[item], index);
			}
        }

		private void SrcOnItemAddedEvent(IReadonlyNotifyList<T1> list, T1 item, int index)
		{
			if (!convertedItems.ContainsKey(item))
				convertedItems[item] = converter(item);
			
			// The source index is used directly, which keeps the destination order equal to the
			// source order.
			destList.Insert(index, convertedItems[item]);
        }

        private void SrcOnItemRemovedEvent(IReadonlyNotifyList<T1> list, T1 item)
		{
			// The cache entry is dropped only after the last copy of the converted item leaves the
			// destination.
			if (convertedItems.ContainsKey(item) && destList.Contains(convertedItems[item]))
			{
				destList.Remove(convertedItems[item]);
				if (!destList.Contains(convertedItems[item]))
					convertedItems.Remove(item);
            }
		}


        #region IDisposable Members

        public void Dispose()
		{
			this.srcList.ItemAddedEvent -= this.SrcOnItemAddedEvent;
			this.srcList.ItemRemovedEvent -= this.SrcOnItemRemovedEvent;
			this.srcList.ItemIndexChangedEvent -= this.SrcListOnItemIndexChangedEvent;
			this.srcList.ItemChangingEvent -= this.SrcListOnItemChangingEvent;
		}

		#endregion
	}
}
