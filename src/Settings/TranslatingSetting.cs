/*
 * A read-only translated view of a setting. While it has subscribers, it keeps the translated
 * value in cachedValue and updates it on each wrapped change, raising an event only when the
 * translation differs. Without subscribers, every read translates afresh.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
	public class TranslatingSetting<Ti, To> : IReadonlySetting<To>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		private event SettingChangeEvent<To> internalChangedEvent;

		To cachedValue;

		IReadonlySetting<Ti> wrappedSetting;
		Func<Ti, To> translateOut;

		public TranslatingSetting(IReadonlySetting<Ti> setting, Func<Ti, To> translateOut)
		{
			wrappedSetting = setting;
			this.translateOut = translateOut;
		}

		public void NotifyChanged()
		{
			internalChangedEvent?.Invoke(Value, Value);
		}

		public event SettingChangeEvent<To> ChangedEvent
		{
			add
			{
				// The cache is refreshed before the new handler is added, so the first subscriber
				// is not called for this catch-up update.
				if (internalHooked.Set())
				{
					TestUpdate(wrappedSetting.Value);

					wrappedSetting.ChangedEvent += WrappedSettingOnChangedEvent;
				}

				internalChangedEvent += value;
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

		private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
		{
			TestUpdate(newValue);
		}

		private void TestUpdate(Ti newValue)
		{
			To nv = translateOut(newValue);

			// cachedValue starts as default(To). For example, if the first translated value equals
			// default(To), the first hook raises nothing.
			if (!Equals(nv, cachedValue))
			{
				To ov = cachedValue;

				cachedValue = nv;
				internalChangedEvent?.Invoke(cachedValue, ov);
			}
		}

		public To Value
		{
			get
			{
				// The cache is trusted only while hooked. Otherwise it may be out of date, so the
				// value is translated directly.
				if(internalHooked.IsSet)
				{
					return cachedValue;	
				}
				else
				{
					return translateOut(wrappedSetting.Value);	
				}
			}
		}

		public string Identifier { get; set; }
	}
}
