using System;
using System.Collections.Generic;
using Velletra.Base.Settings;
using Velletra.Base.Scheduler;
using Velletra.Base.Math;

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// Ensure strict sequential execution of a host of CLRTasks.  Optionally using a scheduler to
    /// ensure a long running CLRTask is not obstructing other tasks from execution (e.g. main ui thread work)<para></para>
    /// Enqueueing a task before a predecessor has finished continues following that task, assumes tasks start near instantaneously and do their work asynchronously,
    /// e.g. a sync event followed by chains of await operations
    /// </summary>
    public class TaskSequence
    {
        private readonly IScheduler optionalSched;

        public string LiveTaskPurpose => live?.purpose ?? "";
        public IReadonlySetting<int> QueueLength => queueLength;

        public System.Threading.Tasks.Task AwaitQueueComplete()
        {
            return queueLength.AwaitPredicate(l => l <= 0);
        }

        public TaskSequence(IScheduler optionalSched = null)
        {
            this.optionalSched = optionalSched;
        }

        public void Next(Func<System.Threading.Tasks.Task> exec)
        {
            NextAwaitable(null, exec);
        }

        public void Next(string uniquePurpose, Func<System.Threading.Tasks.Task> exec)
        {
            NextAwaitable(uniquePurpose, exec);
        }

        public System.Threading.Tasks.Task<T> NextAwaitable<T>(Func<System.Threading.Tasks.Task<T>> exec)
        {
            return ImplNextAwaitable(null, exec);
        }

        public System.Threading.Tasks.Task NextAwaitable(Func<System.Threading.Tasks.Task> exec)
        {
            // The untyped task is wrapped into a bool result so that one generic queue type serves
            // both kinds.
            return ImplNextAwaitable<bool>(null, async () => { await exec(); return true; });
        }

        public System.Threading.Tasks.Task<T> NextAwaitable<T>(string uniquePurpose, Func<System.Threading.Tasks.Task<T>> exec)
        {
            return ImplNextAwaitable(uniquePurpose, exec);
        }

        public System.Threading.Tasks.Task NextAwaitable(string uniquePurpose, Func<System.Threading.Tasks.Task> exec)
        {
            return ImplNextAwaitable<bool>(uniquePurpose, async () => { await exec(); return true; });
        }

        private System.Threading.Tasks.Task<T> ImplNextAwaitable<T>(string uniquePurpose, Func<System.Threading.Tasks.Task<T>> exec)
        {
            lock (this)
            {
                // A new task with a non-blank purpose drops queued tasks with the same purpose, so
                // only the latest one runs; the live task is never cancelled. Dropped tasks end
                // cancelled, so their awaiters do not hang; they are cancelled once out of the
                // queue, as an awaiter may resume at once and queue more.
                if (!string.IsNullOrWhiteSpace(uniquePurpose))
                {
                    var dropped = queue.FindAll(t => t.purpose == uniquePurpose);
                    queue.RemoveAll(t => t.purpose == uniquePurpose);
                    foreach (var t in dropped)
                        t.Cancel();
                }
                var qt = new QueuedTask<T>(exec, optionalSched);
                qt.purpose = uniquePurpose;
                if (live != null)
                {
                    queue.Add(qt);
                    // The count includes the running task, so it is the queue size plus one.
                    this.queueLength.Value = queue.Count + 1;
                }
                else
                {
                    this.queueLength.Value = 1;
                    Do(qt);
                }
                // The caller gets the awaiter, not the run task, so exceptions and cancellation
                // from exec reach the caller while the sequence keeps going.
                return qt.awaiter.Task;
            }
        }

        private List<QueuedTaskBase> queue = new List<QueuedTaskBase>();
        private QueuedTaskBase live = null;
        private ISetting<int> queueLength = new Setting<int>(0);

        private void Do(QueuedTaskBase qt)
        {
            lock (this)
            {
                live = qt;
                this.queueLength.Value = 1 + queue.Count;
                // The continuation fires however the run ends, so a faulted task never stalls the
                // queue.
                qt.RunTask().ContinueWith(Continue);
            }
        }

        private void Continue(System.Threading.Tasks.Task obj)
        {
            lock (this)
            {
                // Clearing live before dequeuing lets the next Do set it again while the lock is
                // still held.
                live = null;
                if (queue.Count > 0)
                {
                    var qt = queue[0];
                    queue.RemoveAt(0);
                    Do(qt);
                }
                else
                {
                    // Setting the count to zero is what releases AwaitQueueComplete.
                    this.queueLength.Value = 0;
                }
            }
        }

        private abstract class QueuedTaskBase
        {
            public string purpose = null;
            public abstract System.Threading.Tasks.Task RunTask();
            public abstract void Cancel();
        }

        private class QueuedTask<T> : QueuedTaskBase
        {
            private Func<System.Threading.Tasks.Task<T>> exec;
            private readonly IScheduler optionalSched;
            public System.Threading.Tasks.TaskCompletionSource<T> awaiter;
            public QueuedTask(Func<System.Threading.Tasks.Task<T>> exec, IScheduler optionalSched)
            {
                if (exec == null) throw new ArgumentNullException("exec");
                this.exec = exec;
                this.optionalSched = optionalSched;
                this.awaiter = new System.Threading.Tasks.TaskCompletionSource<T>();
            }

            public override void Cancel() => awaiter.TrySetCanceled();

            public override System.Threading.Tasks.Task RunTask()
            {
                if (optionalSched != null)
                {
                    // With a scheduler the task is inserted at once on that scheduler, which keeps
                    // long work from blocking it.
                    return optionalSched.InsertAsAsyncTaskImmediate(async () => await DoTask(), nameof(RunTask));
                }
                else
                {
                    return System.Threading.Tasks.Task.Run(DoTask);
                }
            }

            private async System.Threading.Tasks.Task DoTask()
            {
                try
                {
                    // An OperationCanceledException from exec cancels the awaiter instead of
                    // faulting it.
                    var result = await exec();
                    awaiter.SetResult(result);
                    return;
                }
                catch (System.OperationCanceledException)
                {
                    awaiter.SetCanceled();
                }
                catch (Exception ex)
                {
                    awaiter.SetException(ex);
                }
            }
        }
    }
}
