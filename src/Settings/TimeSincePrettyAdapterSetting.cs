/*
 * Turns a DateTime setting into a readable elapsed-time string that is kept current. The
 * constructor computes the first text and, if the offset returned by PrettyString is under
 * 60*60*24*2, schedules Poll after offset + 0.5. Each Poll raises ChangedEvent only when the text
 * differs and then reschedules itself under the same limit. A change of the time setting replaces
 * the pending task with an immediate poll.
 */
using Velletra.Base.Core;
using Velletra.Base.Scheduler;
using System;

namespace Velletra.Base.Settings
{
	public class TimeSincePrettyAdapterSetting : IReadonlySetting<string>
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

		public TimeSincePrettyAdapterSetting(IScheduler s, IReadonlySetting<DateTime> time)
		{
			scheduler = s;
			this.time = time;

			time.ChangedEvent += Time_ChangedEvent;

			double offset;
			val = PrettyString.ToPrettyTimeOffset(DateTimeCache.UtcNow - time.Value, out offset);

			if (offset < 60 * 60 * 24 * 2)
			{
				taskHandle = scheduler.InsertTask(offset + 0.5, Poll);
			}
		}

		private void Time_ChangedEvent(DateTime newValue, DateTime oldValue)
		{
			// Removing the task first prevents the Poll call below from leaving a second scheduled
			// chain.
			scheduler.RemoveTask(taskHandle);
			taskHandle = null;
			Poll();
		}

		void Poll()
		{
			string res = PrettyString.ToPrettyTimeOffset(DateTimeCache.UtcNow - time.Value, out double pollOffset);
			if (res != val)
			{
				string oldval = val;
				val = res;
				ChangedEvent?.Invoke(val, oldval);
			}

			if (polling && pollOffset < 60 * 60 * 24 * 2)
			{
				// The next poll is timed from the offset PrettyString reports, rather than at a
				// fixed rate.
				taskHandle = scheduler.InsertTask(pollOffset + 0.5, Poll);
			}
		}

		public event SettingChangeEvent<string> ChangedEvent;

		public string Identifier { get; set; }

		public void Dispose()
		{
			scheduler.RemoveTask(taskHandle);
			time.ChangedEvent -= Time_ChangedEvent;
			// Set last, so a Poll already scheduled to run no longer queues a follow-up.
			polling = false;
		}
	}
}
