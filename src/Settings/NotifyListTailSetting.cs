/*
 * Exposes the last element of a notify list as a read-only setting whose Value is recomputed on
 * every read. The list's add event is attached only when the CountedBool gate's Set reports true,
 * and detached when its Unset reports true.
 */
using System.Linq;

using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
	public class NotifyListTailSetting<T> : IReadonlySetting<T>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		private IReadonlyNotifyList<T> srcList;

		public NotifyListTailSetting(IReadonlyNotifyList<T> src)
		{
			this.srcList = src;
		}

		private T Compute()
		{
			return srcList.LastOrDefault();
		}

		#region IReadonlySetting<T> Members

		private event SettingChangeEvent<T> internalChangedEvent;

		public event SettingChangeEvent<T> ChangedEvent
		{
			add
			{
				this.internalChangedEvent += value;

				if(this.internalHooked.Set())
				{
					this.srcList.ItemAddedEvent += this.SrcListOnItemAddedEvent;
				}
			}
			remove
			{
				this.internalChangedEvent -= value;

				if (this.internalHooked.Unset()) 
				{
					this.srcList.ItemAddedEvent -= this.SrcListOnItemAddedEvent;
				}
            }
		}

		private void SrcListOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
		{
			// The added item is passed as the new value and the second-to-last element as the old
			// one. With a count of 3, index 1 is used; with a count of 1, index -1 yields
			// default(T).
			this.internalChangedEvent?.Invoke(item, list.ElementAtOrDefault(list.Count - 2));
		}

		public T Value
		{
			get { return this.Compute(); }
		}

        public string Identifier { get; set; }

		#endregion
	}
}
