/*
 * Reduces an entire notify list to a single value through a translate function and exposes that
 * value as a read-only setting. Initialize stores the list and the function, computes the first
 * value, and attaches handlers for add, remove, change and index-change events. Every event
 * recomputes from the whole list and raises ChangedEvent only when the result differs by Equals.
 * Dispose detaches those same four handlers. Until Initialize runs, Value is default(To).
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    public class NotifyListTranslatingSetting<Ti, To> : IReadonlySetting<To>, IDisposable
    {
	    #region IReadonlySetting<T> Members

	    private event SettingChangeEvent<To> internalChangedEvent;

	    public event SettingChangeEvent<To> ChangedEvent
	    {
			add { this.internalChangedEvent += value; }
		    remove { this.internalChangedEvent -= value; }
	    }

		private void WrappedListOnItemAddedEvent(IReadonlyNotifyList<Ti> list, Ti item, int index)
		{
			this.Recalculate(list);
		}

		private void WrappedListOnItemChangedEvent(IReadonlyNotifyList<Ti> list, int index)
		{
			this.Recalculate(list);
		}

		private void WrappedListOnItemRemovedEvent(IReadonlyNotifyList<Ti> list, Ti item)
		{
			this.Recalculate(list);
		}

		private void WrappedListOnItemIndexChangedEvent(IReadonlyNotifyList<Ti> list, Ti item, int previndex, int index)
		{
			this.Recalculate(list);
		}

		private void Recalculate(IReadonlyNotifyList<Ti> newList)
		{
			var old = this.internalValue;
			// The whole list is translated again rather than adjusted per event. For example, with
			// a translate function that returns the count, adding to a 2-item list fires (3, 2). A
			// reorder keeps the count at 2, so no event fires.
			var reCalc = this.translateOut(newList);

			if(!Equals(reCalc, old))
			{
				this.internalValue = reCalc;

				this.internalChangedEvent?.Invoke(reCalc, old);
			}
		}

		public To Value => this.internalValue;

        public string Identifier { get; set; }

		#endregion

		private To internalValue;

		private IReadonlyNotifyList<Ti> wrappedList;
		private Func<IReadOnlyList<Ti>, To> translateOut;

		public void Initialize(IReadonlyNotifyList<Ti> list, Func<IReadOnlyList<Ti>, To> translateOut)
		{
			this.wrappedList = list;
			this.translateOut = translateOut;

			// The first value is stored without raising ChangedEvent, so no handler sees a change
			// for it.
			this.internalValue = translateOut(list);

			this.wrappedList.ItemAddedEvent += this.WrappedListOnItemAddedEvent;
			this.wrappedList.ItemRemovedEvent += this.WrappedListOnItemRemovedEvent;
			this.wrappedList.ItemChangedEvent += this.WrappedListOnItemChangedEvent;
			this.wrappedList.ItemIndexChangedEvent += this.WrappedListOnItemIndexChangedEvent;
		}

		#region IDisposable Members

		public void Dispose()
		{
			this.wrappedList.ItemAddedEvent -= this.WrappedListOnItemAddedEvent;
			this.wrappedList.ItemRemovedEvent -= this.WrappedListOnItemRemovedEvent;
			this.wrappedList.ItemChangedEvent -= this.WrappedListOnItemChangedEvent;
			this.wrappedList.ItemIndexChangedEvent -= this.WrappedListOnItemIndexChangedEvent;
		}

		#endregion
	}
}
