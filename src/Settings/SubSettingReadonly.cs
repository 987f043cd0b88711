/*
 * A read-only view of an inner setting that fetch chooses from the outer setting's value. While it
 * has subscribers, it keeps the current inner setting in subbedSetting, forwards that setting's
 * changes, and moves the subscription when the outer value yields a different inner instance.
 * Value calls fetch again on every read and gives defaultIfNull when fetch returns null.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
	public class SubSettingReadonly<Ti, To> : IReadonlySetting<To> where Ti : class
	{
		private readonly CountedBool internalHooked = new CountedBool();
		private event SettingChangeEvent<To> internalChangedEvent;

		IReadonlySetting<Ti> wrappedSetting;
		IReadonlySetting<To> subbedSetting;
		Func<Ti, IReadonlySetting<To>> fetch;
		Action<Ti, To> set;
		To defaultIfNull;

		public SubSettingReadonly(IReadonlySetting<Ti> setting, Func<Ti, IReadonlySetting<To>> fetch, To defaultIfNull = default(To))
		{
			wrappedSetting = setting;
			this.fetch = fetch;
			this.defaultIfNull = defaultIfNull;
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

					subbedSetting = fetch(wrappedSetting.Value);
					if(subbedSetting != null)
					{
						subbedSetting.ChangedEvent += SubbedSettingOnChangedEvent;
					}
				}
			}

			remove
			{
				internalChangedEvent -= value;
				if (internalHooked.Unset())
				{
					wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;

					if (subbedSetting != null)
					{
						subbedSetting.ChangedEvent -= SubbedSettingOnChangedEvent;
					}
					// Cleared when unhooking, so the next hook fetches afresh instead of relying
					// on an inner setting that is no longer watched.
					subbedSetting = null;
				}
			}
		}

		private void SubbedSettingOnChangedEvent(To newvalue, To oldvalue)
		{
			internalChangedEvent?.Invoke(newvalue, oldvalue);
		}

		private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
		{
			IReadonlySetting<To> nvs = fetch(newValue);



			// This is a reference comparison. If the outer value changes but fetch returns the
			// same inner instance, the subscription stays and no event is raised.
			if (nvs == subbedSetting)
				return;

			// Both values are read before the swap. The event fires even if they are equal, for
			// example two different inner settings that both hold 5.
			To ov = subbedSetting != null ? subbedSetting.Value : defaultIfNull;
			To nv = nvs != null ? nvs.Value : defaultIfNull;


			if (subbedSetting != null)
			{
				subbedSetting.ChangedEvent -= SubbedSettingOnChangedEvent;
			}

			subbedSetting = nvs;

			if (subbedSetting != null)
			{
				subbedSetting.ChangedEvent += SubbedSettingOnChangedEvent;
			}


			internalChangedEvent?.Invoke(nv, ov);
		}

		public To Value 
		{
			get
			{
				var sub = fetch(wrappedSetting.Value);
				if(sub == null)
					return defaultIfNull;
				return sub.Value;
			}
		}
		public string Identifier { get; set; }
	}
}
