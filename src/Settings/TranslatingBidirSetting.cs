/*
 * A two-way converted view of a setting. Reads pass through translateOut and writes pass through
 * translateIn. Changes of the wrapped setting are forwarded, translated, only while this view has
 * subscribers, and only when the translated values differ.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
	public class TranslatingBidirSetting<Ti, To> : ISetting<To>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		private event SettingChangeEvent<To> internalChangedEvent;

		ISetting<Ti> wrappedSetting;
		Func<Ti, To> translateOut;

		Func<To, Ti> translateIn;

		public TranslatingBidirSetting(ISetting<Ti> setting, Func<Ti, To> translateOut, Func<To, Ti> translateIn)
		{
			wrappedSetting = setting;
			this.translateOut = translateOut;
			this.translateIn = translateIn;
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
		/// Both sides are translated before comparing. For example, with a rounding translateOut, a
		/// change from 1.2 to 1.4 gives 1 and 1, and no event is raised.
		/// </summary>
		private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
		{
			To ov = translateOut(oldValue);
			To nv = translateOut(newValue);

			if (!Equals(nv, ov))
			{
				internalChangedEvent?.Invoke(nv, ov);
			}
		}

		public To Value
		{
			get => translateOut(wrappedSetting.Value);
			// No event is raised here. Subscribers hear about the write through the wrapped
			// setting's event, translated by the handler above.
			set => wrappedSetting.Value = translateIn(value);
		}

		public string Identifier { get; set; }
	}
}
