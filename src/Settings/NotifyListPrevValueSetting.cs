using System;
using System.Linq;

namespace Velletra.Base.Settings
{
	/// <summary>
	/// Provides a Read Only setting which returns the NotifyList item prior to the provided item
	/// This is useful for instance in line renderers, which need always need 2 positions and a 3rd position may be a previous one
	/// </summary>
	public class NotifyListPrevValueSetting<T> : IDisposable
	{
		/// <summary>
		/// Holds the item just before val in the list, or default when val is first or missing.
		/// </summary>
		public IReadonlySetting<T> PrevValueSetting = new Setting<T>();

		private IReadonlyNotifyList<T> list;
		private T val;
		
		public NotifyListPrevValueSetting(T val, IReadonlyNotifyList<T> list)
		{
			this.list = list;
			this.val = val;
			
			// Only NotifyList is accepted, since UpdatePrevValue needs its IndexOf.
			if (!(list is NotifyList<T>)) throw new NotImplementedException($"NotifyListPrevValueSetting only accepts NotifyList<T> types.  It received {list}");
			
			list.ItemAddedEvent += ListOnItemAddedEvent; 
			list.ItemChangedEvent += ListOnItemChangedEvent; 
			list.ItemIndexChangedEvent += ListOnItemIndexChangedEvent;
			list.ItemRemovedEvent += ListOnItemRemovedEvent;
			UpdatePrevValue();
		}
		
		/// <summary>
		/// The setting is computed at construction, and again on each list event.
		/// </summary>
		private void ListOnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
		{
			UpdatePrevValue();
		}

		private void ListOnItemIndexChangedEvent(IReadonlyNotifyList<T> list, T item, int previndex, int index)
		{
			UpdatePrevValue();
		}

		private void ListOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
		{
			UpdatePrevValue();
		}

		private void ListOnItemChangedEvent(IReadonlyNotifyList<T> list, int index)
		{
			UpdatePrevValue();
		}

		private void UpdatePrevValue()
		{
			// Any change, including removal of val itself, resets the setting to default.
			if (!list.Contains(val))
			{
				(PrevValueSetting as Setting<T>).Value = default;
				return;
			}

			var indexOfMe = (list as NotifyList<T>).IndexOf(val);
			if (indexOfMe == 0)
			{
				(PrevValueSetting as Setting<T>).Value = default;
				return;
			}

			(PrevValueSetting as Setting<T>).Value = list[indexOfMe - 1];
		}

		public void Dispose()
		{
			list.ItemAddedEvent -= ListOnItemAddedEvent; 
			list.ItemChangedEvent -= ListOnItemChangedEvent; 
			list.ItemIndexChangedEvent -= ListOnItemIndexChangedEvent;
			list.ItemRemovedEvent -= ListOnItemRemovedEvent;
		}
	}
}
