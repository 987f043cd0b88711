/*
 * Checks the extension methods that queue work on a running scheduler thread named "Scheduler
 * Thread" and hand back its results as tasks. Also covers the awaitables that move an async method
 * between that thread and thread-pool workers. Failures, including ones thrown before any task
 * exists, must fault the returned task instead of escaping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.Scheduler;
using Xunit;
using Sched = Velletra.Base.Scheduler.Scheduler;

namespace Velletra.Base.Tests.Scheduler
{
    public class SchedulerExtensionsTests
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Waits at most Limit for the task and gives its result, so a hang fails the assertion
        /// instead of blocking the run.
        /// </summary>
        static T Within<T>(Task<T> t) { Assert.True(t.Wait(Limit)); return t.Result; }

        [Fact]
        public void BridgesTasksToTheSchedulerThread()
        {
            // Waits are synchronous so that the test's own steps never run on the scheduler thread.
            var s = new Sched();
            s.StartSchedulerThread();
            try
            {
                string seen = null;
                // InsertTaskImmediateAndWait returns only after the action has run, so seen is
                // already set when the wait ends.
                Assert.True(Task.Run(() => s.InsertTaskImmediateAndWait(() => seen = Thread.CurrentThread.Name)).Wait(Limit));
                Assert.Equal("Scheduler Thread", seen);
                Assert.Equal(7, Within(s.InsertAsAsyncTaskImmediate(async () => { await Task.Yield(); return 7; })));
                Assert.True(s.InsertAsAsyncTaskImmediate(() => Task.Delay(10)).Wait(Limit));
                Assert.Equal(3, Within(s.InsertAsSyncTaskImmediate(() => 3)));
                // A throwing action still lets the waiting caller go on.
                Assert.True(Task.Run(() => s.InsertTaskImmediateAndWait(() => throw new InvalidOperationException())).Wait(Limit));
            }
            finally { s.StopSchedulerThread(); }
        }

        [Fact]
        public void SwitchesChangeThreadHoweverLateTheAwait()
        {
            var s = new Sched();
            s.StartSchedulerThread();
            try
            {
                async Task<(string, bool)> Switch()
                {
                    // The awaitable is made here but awaited only after 20 ms, showing the switch
                    // still happens when the await comes late.
                    var toScheduler = s.ToSchedulerThread();
                    await Task.Delay(20);
                    await toScheduler;
                    string onScheduler = Thread.CurrentThread.Name;
                    var toWorker = s.ToWorkerThread();
                    Thread.Sleep(20);
                    await toWorker;
                    // After ToWorkerThread the method continues on a thread-pool thread, which the
                    // tuple reports.
                    return (onScheduler, Thread.CurrentThread.IsThreadPoolThread);
                }
                Assert.Equal(("Scheduler Thread", true), Within(Task.Run(Switch)));
            }
            finally { s.StopSchedulerThread(); }
        }

        [Fact]
        public void FailuresFaultTheReturnedTask()
        {
            var s = new ManualOnlyScheduler();
            // The manual scheduler lets the test choose when the sync task runs. At time 0.2 the
            // 0.5 s task is still pending; after the update to 1.0 it is faulted with the thrown
            // exception.
            var sync = s.InsertAsSyncTask<int>(0.5, () => throw new InvalidOperationException());
            var async = s.InsertAsAsyncTaskImmediate(() => Task.FromException(new FormatException()));
            // Functions that throw before returning a task.
            var early = s.InsertAsAsyncTaskImmediate(() => throw new FormatException());
            var earlyTyped = s.InsertAsAsyncTaskImmediate<int>(() => throw new FormatException());
            s.UpdateToTime(0.2);
            Assert.False(sync.IsCompleted);
            s.UpdateToTime(1.0);
            Assert.IsType<InvalidOperationException>(sync.Exception.InnerException);
            Assert.Throws<AggregateException>(() => async.Wait(5000));
            Assert.IsType<FormatException>(Assert.Throws<AggregateException>(() => early.Wait(5000)).InnerException);
            Assert.IsType<FormatException>(Assert.Throws<AggregateException>(() => earlyTyped.Wait(5000)).InnerException);
        }
    }
}
