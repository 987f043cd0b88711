using System;
using System.Diagnostics;

namespace Velletra.Base.Scheduler
{
    /// <summary>
    /// Runs every action synchronously on the calling thread. The delay is ignored and the thread
    /// checks do nothing.
    /// </summary>
    public class ImmediateOnlyScheduler : IScheduler
    {
        //Stopwatch is more accurate than DateTime.Now.Millisecond, 
        //        since in linux DateTime.Now.Millisecond has a resolution of about 10ms.
        //And in windows it is actually much better, but in both OS's the time occurs in units of 10
        //e.g.  i see "120" "130" "140" "150" "160" ...
        //       StopWatch is in microsecond resolution on linux and nanosecond resolution on windows
        Stopwatch watch;
        public ImmediateOnlyScheduler()
        {
            watch = new Stopwatch();
            watch.Start();
        }

        public double CurrentTime => watch.Elapsed.TotalSeconds;
        public IScheduledHandle InsertTaskImmediate(Action action, string taskName = "")
        {
            action();
            return new NilScheduledHandle();
        }

        /// <summary>
        /// The delay is ignored, and the action runs before this method returns.
        /// </summary>
        public IScheduledHandle InsertTask(double delay, Action action, string taskName = "")
        {
            action();
            return new NilScheduledHandle();
        }

        public void RemoveTask(IScheduledHandle handle)
        {
        }

        public void AssertIsInSchedulerThread()
        {
        }

        public void ThrowIfNotInSchedulerThread()
        {
        }
    }
}
