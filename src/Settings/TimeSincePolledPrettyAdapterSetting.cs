/*
 * Publishes a readable "time since" string for a DateTime setting. The string is recomputed on a
 * scheduler task and whenever the time setting changes. PrettyString returns the text together
 * with an offset. Offset + 0.5 becomes the delay before the next poll. Rescheduling stops once the
 * offset reaches 172800 (two days counted in seconds), or after Dispose.
 */
using Velletra.Base.Core;
using Velletra.Base.Scheduler;
using System;

namespace Velletra.Base.Settings
{
	public class TimeSincePolledPrettyAdapterSetting : IReadonlySetting<string>
	{
		IScheduler scheduler;
		IScheduledHandle taskHandle;
		IReadonlySetting<DateTime> time;
		public string Value
		{
			get => val;
		}

		bool polling = true;

		string val = "";

		public TimeSincePolledPrettyAdapterSetting(IScheduler s, IReadonlySetting<DateTime> time)
		{
			scheduler = s;
			this.time = time;

			time.ChangedEvent += Time_ChangedEvent;

			double offset;
			val = PrettyString.ToPrettyTimeOffset(DateTimeCache.UtcNow - time.Value, out offset);

			if(offset < 60 * 60 * 24 * 2)
			{
				taskHandle = scheduler.InsertTask(offset + 0.5, Poll);
			}
		}

		/// <summary>
		/// The pending task is removed before polling, because Poll schedules a new one; otherwise
		/// two poll chains would run.
		/// </summary>
		private void Time_ChangedEvent(DateTime newValue, DateTime oldValue)
		{
			scheduler.RemoveTask(taskHandle);
			taskHandle = null;
			Poll();
		}

		void Poll()
		{
			string res = PrettyString.ToPrettyTimeOffset(DateTimeCache.UtcNow - time.Value, out double offset);
			// Listeners hear only about changes in the text, not about every poll.
			if (res != val)
			{
				string oldval = val;
				val = res;
				ChangedEvent?.Invoke(val, oldval);
			}

			if (polling && offset < 60 * 60 * 24 * 2)
			{
				taskHandle = scheduler.InsertTask(offset + 0.5, Poll);
			}
		}

		public event SettingChangeEvent<string> ChangedEvent;

		public string Identifier { get; set; }

		/// <summary>
		/// Clearing polling stops a Poll that still runs from scheduling itself again.
		/// </summary>
		public void Dispose()
		{
			scheduler.RemoveTask(taskHandle);
			time.ChangedEvent -= Time_ChangedEvent;
			polling = false;
		}
	}
}
