/*
 * Presents two settings as a single setting of a pair. The wrapped settings are hooked and
 * unhooked as internalHooked's Set and Unset report, according to this object's own subscriptions.
 * Assigning Value writes each differing part while deferUpdate is raised, which silences the
 * per-part handlers, and then raises one event for the whole pair.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
	public class SettingTuple<AT, BT> : ISetting<Tuple<AT, BT>>
	{
		/// <summary>
		/// While true, the part handlers drop events so that an assignment to Value raises a single
		/// pair event.
		/// </summary>
		private bool deferUpdate = false;

		private readonly CountedBool internalHooked = new CountedBool();

		private event SettingChangeEvent<Tuple<AT, BT>> internalChangedEvent;

		ISetting<AT> wrappedSettingA;
		ISetting<BT> wrappedSettingB;

		public SettingTuple(ISetting<AT> settingA, ISetting<BT> settingB)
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
		/// Only A moved, so both the new and old tuples carry B's current value.
		/// </summary>
		private void WrappedSettingAOnChangedEvent(AT newValue, AT oldValue)
		{
			if(deferUpdate)
				return;


			internalChangedEvent?.Invoke(Tuple.Create(newValue, wrappedSettingB.Value), Tuple.Create(oldValue, wrappedSettingB.Value));
		}

		private void WrappedSettingBOnChangedEvent(BT newValue, BT oldValue)
		{
			if(deferUpdate)
				return;

			internalChangedEvent?.Invoke(Tuple.Create(wrappedSettingA.Value, newValue), Tuple.Create(wrappedSettingA.Value, oldValue));
		}

		/// <summary>
		/// Raises with the current pair as both the new and old value.
		/// </summary>
		public void NotifyChanged()
		{
			internalChangedEvent?.Invoke(Value, Value);
		}


		public Tuple<AT, BT> Value
		{
			get => Tuple.Create(wrappedSettingA.Value, wrappedSettingB.Value);

			set
			{
				try
				{
					deferUpdate = true;
					bool changed = false;
					// The old pair is captured before any write. For example, setting (1, "x") to
					// (2, "y") raises one event with new (2, "y") and old (1, "x").
					var oldValue = Value;
					if (!Equals(wrappedSettingA.Value, value.Item1))
					{
						changed = true;
						wrappedSettingA.Value = value.Item1;
					}

					if (!Equals(wrappedSettingB.Value, value.Item2))
					{
						changed = true;
						wrappedSettingB.Value = value.Item2;
					}

					if (changed)
					{
						internalChangedEvent?.Invoke(Value, oldValue);
					}
				}
				finally
				{
					// Resetting deferUpdate in finally keeps part changes forwarding even if a
					// wrapped setter throws.
					deferUpdate = false;
				}
			}
		}

		public string Identifier { get; set; }
	}
}
