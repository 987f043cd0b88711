/*
 * A read-only view of two settings as a pair. A change to either part is forwarded as a pair
 * event. The parts are hooked only as internalHooked's Set and Unset report. Value builds a new
 * tuple on every read. Because there is no setter, no suppression flag is needed.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
	public class SettingTupleReadonly<AT, BT> : IReadonlySetting<Tuple<AT, BT>>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		private event SettingChangeEvent<Tuple<AT, BT>> internalChangedEvent;

		IReadonlySetting<AT> wrappedSettingA;
		IReadonlySetting<BT> wrappedSettingB;

		public SettingTupleReadonly(IReadonlySetting<AT> settingA, IReadonlySetting<BT> settingB)
		{
			wrappedSettingA = settingA;
			wrappedSettingB = settingB;
		}

		public event SettingChangeEvent<Tuple<AT, BT>> ChangedEvent
		{
			add
			{
				internalChangedEvent += value;
				if (internalHooked.Set())
				{
					wrappedSettingA.ChangedEvent += WrappedSettingAOnChangedEvent;
					wrappedSettingB.ChangedEvent += WrappedSettingBOnChangedEvent;
				}
			}

			remove
			{
				internalChangedEvent -= value;

				if (internalHooked.Unset())
				{
					wrappedSettingA.ChangedEvent -= WrappedSettingAOnChangedEvent;
					wrappedSettingB.ChangedEvent -= WrappedSettingBOnChangedEvent;
				}
			}
		}

		/// <summary>
		/// The old tuple reuses B's current value. For example, A going from 1 to 2 while B is "x"
		/// raises new (1→) (2, "x") with old (1, "x").
		/// </summary>
		private void WrappedSettingAOnChangedEvent(AT newValue, AT oldValue)
		{
			internalChangedEvent?.Invoke(Tuple.Create(newValue, wrappedSettingB.Value), Tuple.Create(oldValue, wrappedSettingB.Value));
		}

		private void WrappedSettingBOnChangedEvent(BT newValue, BT oldValue)
		{
			internalChangedEvent?.Invoke(Tuple.Create(wrappedSettingA.Value, newValue), Tuple.Create(wrappedSettingA.Value, oldValue));
		}

		/// <summary>
		/// Reads both wrapped settings at the moment of the call.
		/// </summary>
		public Tuple<AT, BT> Value => Tuple.Create(wrappedSettingA.Value, wrappedSettingB.Value);

		public string Identifier { get; set; }
	}
}
