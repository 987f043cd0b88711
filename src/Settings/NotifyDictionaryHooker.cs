/*
 * Mirrors the current list of a setting into a dictionary whose keys and values are the same
 * items, so membership can be checked by key instead of by scanning the list. When the setting
 * swaps in a new list, the handler drops keys the new list lacks, adds the new list's items, and
 * moves the add and remove subscriptions from the old list to the new one.
 */
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Settings
{
	//If you need a list referenced as a dictionary for optimization...
	public class NotifyDictionaryHooker<T>
	{
		private IReadonlySetting<IReadonlyNotifyList<T>> listSrc;

		private NotifyDictionary<T, T> result = new NotifyDictionary<T, T>();
		public IReadonlyNotifyDictionary<T, T> Result => result;
		
		public NotifyDictionaryHooker(IReadonlySetting<IReadonlyNotifyList<T>> listSrc)
		{
			this.listSrc = listSrc;
			
			listSrc.ChangedEvent += SrcChanged;
			// Runs the swap handler once with no old list, so the dictionary is filled before any
			// event arrives.
			SrcChanged(listSrc.Value, null);
		}

		private void SrcChanged(IReadonlyNotifyList<T> newvalue, IReadonlyNotifyList<T> oldvalue)
		{
			if (oldvalue != null)
			{
				oldvalue.ItemAddedEvent -= NewvalueOnItemAddedEvent;
				oldvalue.ItemRemovedEvent -= NewvalueOnItemRemovedEvent;
			}

			//Remove old information
			var removed = new List<T>();
			foreach (var key in result.Keys)
			{
				if (!newvalue.Contains(key)) removed.Add(key);
			}

			foreach (var rem in removed)
			{
				result.Remove(rem);
			}
			
			//Populate dictionary with element, element  : Purpose is showing/hiding only, we don't need actual values
			foreach (var item in newvalue)
			{
				result[item] = item;
			}
				
			newvalue.ItemAddedEvent += NewvalueOnItemAddedEvent;
			newvalue.ItemRemovedEvent += NewvalueOnItemRemovedEvent;
		}
		
		private void NewvalueOnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
		{
			result.Remove(item);
		}

		private void NewvalueOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
		{
			result[item] = item;
		}

		public void Cease()
		{
			listSrc.ChangedEvent -= SrcChanged;
		}
	}
}
