using System;
using System.Runtime.CompilerServices;

namespace Velletra.Base.Scheduler
{
    /// <summary>
    /// Runs actions after a delay in seconds, or as soon as it can.
    /// </summary>
    public interface IScheduler
    {
        IScheduledHandle InsertTask(double delaySeconds, Action action, [CallerMemberName] string taskName = "");
        IScheduledHandle InsertTaskImmediate(Action action, [CallerMemberName] string taskName = "");
        void RemoveTask(IScheduledHandle handle);
    }

    /// <summary>
    /// Identifies a task inserted into an IScheduler, so that it can be removed.
    /// </summary>
    public interface IScheduledHandle
    {
    }
}
