/*
 * Mirrors a source list into its own list only while a boolean setting is true. When the setting
 * turns false, it unsubscribes from the source and empties the mirror; when it turns true, it
 * subscribes and copies every source item. While on, source events are applied at the same
 * indices, so the mirror matches the source one to one. Dispose detaches from the setting and runs
 * the off path.
 */
using System;

namespace Velletra.Base.Settings
{
	//Used to display a filtered list of values that "HasValues()"
	//This is useful for only displaying collections at certain LODs
	public class NotifyListHasValuesFilter<T> : IDisposable
	{
		private IReadonlyNotifyList<T> srcList;
		private IReadonlySetting<bool> hasValuesFilter;

		private NotifyList<T> destList = new NotifyList<T>();
		public IReadonlyNotifyList<T> Result => destList;
		
		public NotifyListHasValuesFilter(IReadonlyNotifyList<T> src, IReadonlySetting<bool> hasValuesFilter)
		{
			srcList = src;
			this.hasValuesFilter = hasValuesFilter;
			
			hasValuesFilter.ChangedEvent += HasValuesFilterOnChangedEvent;
			// Applies the setting's current state once, so the mirror starts filled when the flag
			// is already true.
			HasValuesFilterOnChangedEvent(hasValuesFilter.Value, false);
		}

		public void Dispose()
		{
			hasValuesFilter.ChangedEvent -= HasValuesFilterOnChangedEvent;
			HasValuesFilterOnChangedEvent(false, false);
		}

		private void HasValuesFilterOnChangedEvent(bool newvalue, bool oldvalue)
		{
			if (newvalue)
			{
				srcList.ItemAddedEvent += SrcOnItemAddedEvent; 
				srcList.ItemRemovedEvent += SrcOnItemRemovedEvent;
				srcList.ItemIndexChangedEvent += SrcListOnItemIndexChangedEvent;
				srcList.ItemChangingEvent += SrcListOnItemChangingEvent;

				foreach (var item in srcList) destList.Add(item);
			}
			else
			{
				srcList.ItemAddedEvent -= SrcOnItemAddedEvent; 
				srcList.ItemRemovedEvent -= SrcOnItemRemovedEvent;
				srcList.ItemIndexChangedEvent -= SrcListOnItemIndexChangedEvent;
				srcList.ItemChangingEvent -= SrcListOnItemChangingEvent;

				destList.Clear();
			}
		}

		private void SrcListOnItemChangingEvent(IReadonlyNotifyList<T> list, T replacement, T prev, int index)
		{
			if (destList.Contains(prev)) destList.Remove(prev);
			// Inserts at the source index directly, which relies on the mirror having the same
			// layout as the source.
			destList.Insert(index, replacement);
		}

		private void SrcListOnItemIndexChangedEvent(IReadonlyNotifyList<T> list, T item, int prevIndex, int index)
		{
			destList.SetIndex(item, index);
		}

		private void SrcOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
		{
			destList.Insert(index, item);
		}
		
		private void SrcOnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
		{
			if (destList.Contains(item)) destList.Remove(item);
		}
	}
}
