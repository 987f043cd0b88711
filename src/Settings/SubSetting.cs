/*
 * Follows a setting nested inside the current value of another setting, with fetch picking the
 * inner setting from the outer value. While it has subscribers, it holds and listens to the
 * current inner setting and moves that subscription when the outer value changes. Reads and writes
 * call fetch again each time. With no inner setting, reads give valIfNull and writes are dropped.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
	public class SubSetting<Ti, To> : ISetting<To> where Ti : class
	{
		/// <summary>
		/// The inner setting currently subscribed to. It is only kept up to date while this setting
		/// has subscribers.
		/// </summary>
		ISetting<To> internalSettingHooked = null;
		private readonly CountedBool internalHooked = new CountedBool();
		private event SettingChangeEvent<To> internalChangedEvent;

		IReadonlySetting<Ti> wrappedSetting;
		Func<Ti, ISetting<To>> fetch;
		To valIfNull;

		public SubSetting(IReadonlySetting<Ti> setting, Func<Ti, ISetting<To>> fetch, To valIfNull)
		{
			wrappedSetting = setting;
			this.fetch = fetch;
			this.valIfNull = valIfNull;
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

					// The inner setting is fetched when hooking, so changes of the inner setting
					// are forwarded even before the outer value first changes.
					internalSettingHooked = fetch(wrappedSetting.Value);
					if (internalSettingHooked != null)
					{
						internalSettingHooked.ChangedEvent += InternalSettingValueChanged;
					}
				}
			}

			remove
			{
				internalChangedEvent -= value;
				if (internalHooked.Unset())
				{
					wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;
					if (internalSettingHooked != null)
					{
						internalSettingHooked.ChangedEvent -= InternalSettingValueChanged;
					}
				}
			}
		}

		/// <summary>
		/// Moves the subscription from the old inner setting to the one fetched from the new outer
		/// value. An event is raised only when the visible value differs.
		/// </summary>
		private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
		{
			// Read before unsubscribing, because internalSettingHooked is replaced below.
			To ov = internalSettingHooked != null ? internalSettingHooked.Value : default(To);

			if (internalSettingHooked != null)
			{
				internalSettingHooked.ChangedEvent -= InternalSettingValueChanged;
			}

			internalSettingHooked = fetch(newValue);

			To nv = default(To);

			if (internalSettingHooked != null)
			{
				internalSettingHooked.ChangedEvent += InternalSettingValueChanged;
				nv = internalSettingHooked.Value;
			}



			if (!Equals(nv, ov))
			{
				internalChangedEvent?.Invoke(nv, ov);
			}
		}

		private void InternalSettingValueChanged(To newvalue, To oldvalue)
		{
			internalChangedEvent?.Invoke(newvalue, oldvalue);
		}

		public To Value
		{
			get
			{
				var set = fetch(wrappedSetting.Value);
				if (set != null)
				{
					return set.Value;
				}
				return valIfNull;
			}
			set
			{
				// With no inner setting, the assigned value is discarded.
				var set = fetch(wrappedSetting.Value);
				if (set != null)
				{
					set.Value = value;
				}
			}
		}

		public string Identifier { get; set; }
	}
}
