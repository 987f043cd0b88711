/*
 * Exercises the scheduler's lifecycle. A dedicated thread named "Scheduler Thread" is started and
 * stopped, including from inside one of its own tasks and while a task runs past the join wait.
 * The scheduler is also driven by hand from the calling thread, with real or manual time. Finally
 * it borrows a host thread through ConsumeCurrentThreadForScheduling until StopSchedulerThread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.Scheduler;
using Xunit;
using Sched = Velletra.Base.Scheduler.Scheduler;

namespace Velletra.Base.Tests.Scheduler
{
    public class SchedulerTests
    {
        [Fact]
        public void RunsDelayedTasksOnItsThreadAndRunsAgainAfterRestart()
        {
            // Waits are synchronous so that the test's own steps never run on the scheduler thread.
            var s = new Sched();
            s.StartSchedulerThread();
            try
            {
                var sw = Stopwatch.StartNew();
                var ran = new TaskCompletionSource<(string, double)>();
                // The task records the thread it ran on and the seconds since the stopwatch
                // started, so the check below fails if the 0.1 s delay ran early.
                s.InsertTask(0.1, () => ran.SetResult((Thread.CurrentThread.Name, sw.Elapsed.TotalSeconds)));
                Assert.True(ran.Task.Wait(5000));
                Assert.Equal("Scheduler Thread", ran.Task.Result.Item1);
                Assert.True(ran.Task.Result.Item2 >= 0.1, $"ran after {ran.Task.Result.Item2} s");
                // InsertAsSyncTask with delay 0 returns a task that completes with the function's
                // result.
                var nine = s.InsertAsSyncTask(0, () => 9);
                Assert.True(nine.Wait(5000));
                Assert.Equal(9, nine.Result);

                // After a stop IsRunning is false, and a fresh StartSchedulerThread must run newly
                // queued tasks again.
                s.StopSchedulerThread();
                Assert.False(s.IsRunning);
                s.StartSchedulerThread();
                var again = new ManualResetEventSlim();
                s.InsertTask(0.05, again.Set);
                Assert.True(again.Wait(5000));
            }
            finally { s.StopSchedulerThread(); }
        }

        [Fact]
        public void StopCalledFromATaskEndsTheThreadWithoutError()
        {
            var s = new Sched();
            Exception seen = null;
            s.ExceptionOccured += (e, msg) => seen = e;
            Thread thread = null;
            var done = new ManualResetEventSlim();
            s.StartSchedulerThread();
            try
            {
                // Stops the scheduler from its own thread. The finally sets done even if the stop
                // throws, and ExceptionOccured must stay silent while the captured thread ends.
                s.InsertTaskImmediate(() => { thread = Thread.CurrentThread; try { s.StopSchedulerThread(); } finally { done.Set(); } });
                Assert.True(done.Wait(5000));
                Assert.True(thread.Join(5000));
                Assert.Null(seen);
                Assert.False(s.IsRunning);
            }
            finally { s.StopSchedulerThread(); }
        }

        [Fact]
        public void StopAndStartFromATaskLeaveOneThreadRunning()
        {
            var s = new Sched();
            Thread stopped = null;
            var restarted = new ManualResetEventSlim();
            s.StartSchedulerThread();
            try
            {
                // Stop and start within one task. The old thread must end, and later tasks must
                // run on the thread SchedulerThread now names.
                s.InsertTaskImmediate(() => { stopped = Thread.CurrentThread; s.StopSchedulerThread(); s.StartSchedulerThread(); restarted.Set(); });
                Assert.True(restarted.Wait(5000));
                Assert.True(stopped.Join(5000), "stopped thread still running");
                var ran = new TaskCompletionSource<Thread>();
                s.InsertTask(0.05, () => ran.SetResult(Thread.CurrentThread));
                Assert.True(ran.Task.Wait(5000));
                Assert.Same(s.SchedulerThread, ran.Task.Result);
            }
            finally { s.StopSchedulerThread(); }
        }

        [Fact]
        public void StopInterruptsATaskThatOutlastsTheJoinAndCanStartAgain()
        {
            var s = new Sched();
            Thread thread = null;
            var started = new ManualResetEventSlim();
            s.StartSchedulerThread();
            // The sleep outlasts the stop's join wait. The thread must still end within 5 s after
            // StopSchedulerThread returns, and a later start must work.
            s.InsertTaskImmediate(() => { thread = Thread.CurrentThread; started.Set(); Thread.Sleep(20000); });
            Assert.True(started.Wait(5000));
            s.StopSchedulerThread(); // waits 5 s for the join, then interrupts the sleep
            Assert.True(thread.Join(5000));

            s.StartSchedulerThread();
            try
            {
                var again = new ManualResetEventSlim();
                s.InsertTaskImmediate(again.Set);
                Assert.True(again.Wait(5000));
            }
            finally { s.StopSchedulerThread(); }
        }

        [Fact]
        public void DrivenByHandTasksRunOnTheCallersThread()
        {
            var s = new Sched();
            int ran = 0;
            // With no thread started, UpdateForTime runs due tasks on the caller's thread, which
            // ThrowIfNotInSchedulerThread accepts. The 0.3 s delay is in real time, so only the
            // update after 350 ms runs the task.
            s.InsertTask(0.3, () => { s.ThrowIfNotInSchedulerThread(); ran++; });
            s.UpdateForTime();
            Assert.Equal(0, ran);
            Thread.Sleep(350);
            s.UpdateForTime();
            Assert.Equal(1, ran);

            // After manual time is set to 0, a 1.0 s task stays pending at 0.5 and runs at 1.5.
            // CurrentTime then reads the manual value 1.5.
            s.UpdateToManualTime(0);
            s.InsertTask(1.0, () => ran++);
            s.UpdateToManualTime(0.5);
            Assert.Equal(1, ran);
            s.UpdateToManualTime(1.5);
            Assert.Equal(2, ran);
            Assert.Equal(1.5, s.CurrentTime);
        }

        [Fact]
        public void ConsumesAHostThreadUntilStopped()
        {
            var s = new Sched();
            string name = null;
            var ran = new ManualResetEventSlim();
            // The thread calling ConsumeCurrentThreadForScheduling runs the tasks, so they see the
            // name "host". StopSchedulerThread makes that call return, letting the join succeed.
            var host = new Thread(s.ConsumeCurrentThreadForScheduling) { Name = "host" };
            host.Start();
            try
            {
                s.InsertTask(0.05, () => { name = Thread.CurrentThread.Name; ran.Set(); });
                Assert.True(ran.Wait(5000));
                Assert.Equal("host", name);
            }
            finally
            {
                s.StopSchedulerThread();
                Assert.True(host.Join(5000));
            }
        }
    }
}
