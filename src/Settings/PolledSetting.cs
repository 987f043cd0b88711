/*
 * Samples a function on a scheduler interval and exposes the latest result as a read-only setting.
 * Each poll raises ChangedEvent when the value differs by Equals, then schedules itself again
 * pollTime later. Dispose removes the pending task and stops further rescheduling.
 */
using Velletra.Base.Scheduler;
using System;

namespace Velletra.Base.Settings
{
	public class PolledSetting<T> : IReadonlySetting<T>, IDisposable
	{
		#region IReadonlyValueSource<T> Members

		public T Value
		{
			get { return val; }
		}

		#endregion

		T val;

		IScheduler scheduler;
		float pollTime;
		Func<T> pollTest;

		IScheduledHandle taskHandle;

		bool polling = true;

		public PolledSetting(IScheduler s, float time, Func<T> poll)
		{
			this.scheduler = s;
			this.pollTest = poll;
			this.pollTime = time;

			// The first poll compares against default(T) and runs before any handler can be
			// attached.
			this.Poll();
		}

		void Poll()
		{
			var old = val;
			val = pollTest();

			if (!Equals(old, val))
			{
				ChangedEvent?.Invoke(val, old);
			}

			if (polling)
				taskHandle = this.scheduler.InsertTask(pollTime, Poll, "Poll");
		}

		#region ISetting<T> Members

		public event SettingChangeEvent<T> ChangedEvent;

		public string Identifier { get; set; }

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.scheduler.RemoveTask(this.taskHandle);

			this.polling = false;
		}

		#endregion
	}
}
