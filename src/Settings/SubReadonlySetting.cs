/*
 * Exposes a value derived from a wrapped setting through fetch, and writes it back by applying the
 * set action to the wrapped setting's current value. Changes of the wrapped setting are forwarded
 * only while this setting has subscribers, and only when the fetched value differs.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
	public class SubReadonlySetting<Ti, To> : ISetting<To>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		private event SettingChangeEvent<To> internalChangedEvent;

		IReadonlySetting<Ti> wrappedSetting;
		Func<Ti, To> fetch;
		Action<Ti, To> set;

		public SubReadonlySetting(IReadonlySetting<Ti> setting, Func<Ti, To> fetch, Action<Ti, To> set)
		{
			wrappedSetting = setting;
			this.fetch = fetch;
			this.set = set;
		}

		public void NotifyChanged() 
		{
			internalChangedEvent?.Invoke(Value, Value);
		}

		public event SettingChangeEvent<To> ChangedEvent
		{
			add
			{
				internalChangedEvent += value;
				if (internalHooked.Set())
				{
					wrappedSetting.ChangedEvent += WrappedSettingOnChangedEvent;
				}
			}

			remove
			{
				internalChangedEvent -= value;
				if (internalHooked.Unset())
				{
					wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;
				}
			}
		}

		/// <summary>
		/// Both the old and new wrapped values go through fetch. If the wrapped value changes but
		/// the fetched part stays the same, nothing is raised.
		/// </summary>
		private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
		{
			To ov = fetch(oldValue);
			To nv = fetch(newValue);

			if (!Equals(nv, ov))
			{
				internalChangedEvent?.Invoke(nv, ov);
			}
		}

		public To Value
		{
			get => fetch(wrappedSetting.Value);
			set
			{
				// The old value is read before writing. The new value is re-fetched afterwards, so
				// the event reports what fetch now yields. An assignment always raises, even when
				// the value is unchanged.
				To oldValue = Value;
				set(wrappedSetting.Value, value);
				internalChangedEvent?.Invoke(fetch(wrappedSetting.Value), oldValue);
			}
		}
		public string Identifier { get; set; }
	}
}
