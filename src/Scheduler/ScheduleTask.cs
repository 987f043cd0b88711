/*
 * Wraps an action as a scheduler task whose status moves from Waiting through Queued and Running
 * to Complete. A cancel flag, checked just before the action runs, can stop it from running. The
 * base class reports a delay of zero. ScheduleTaskSingle reports the fixed delay it was built
 * with, which the schedulers add to their clock to place it.
 */
using System;
namespace Velletra.Base.Scheduler
{
    public class ScheduleTask : IScheduledHandle
    {
        public enum TaskStatus
        {
            Waiting,
            Queued,
            Running,
            Complete
        }

        protected TaskStatus status = TaskStatus.Waiting;
        private Action taskInvokation;

        protected bool cancelExecution = false;

        /// <summary>
        /// Current Status
        /// </summary>
        public TaskStatus Status => status;

        public Action Invokation => taskInvokation;
        
        public bool CancelExecution { set => cancelExecution = value; }

        public string TaskName { get; set; }

        protected ScheduleTask(Action task)
        {
            taskInvokation = task;
            status = TaskStatus.Waiting;
        }

        /// <summary>
        /// Only a Waiting task moves to Queued, so a later call never undoes Running or Complete.
        /// </summary>
        internal void MarkAsQueued()
        {
            if(status == TaskStatus.Waiting) 
                status = TaskStatus.Queued;
        }

        /// <summary>
        /// A cancelled task returns with its status unchanged. If the action throws, the status
        /// stays Running.
        /// </summary>
        public virtual void Invoke(IScheduler scheduler, double intendedtime)
        {
            if (cancelExecution) return;
            status = TaskStatus.Running;
            taskInvokation?.Invoke();
            status = TaskStatus.Complete;
        }
        public virtual double CalculateDesiredRelativeInvokeTime()
        {
            return 0;
        }
    }

    public class ScheduleTaskSingle : ScheduleTask
    {
        private double howlongfromnow;

        public ScheduleTaskSingle(double howlongfromnow, Action task) : base(task)
        {
            this.howlongfromnow = howlongfromnow;
        }

        public override double CalculateDesiredRelativeInvokeTime()
        {
            return howlongfromnow;
        }
    }
}
