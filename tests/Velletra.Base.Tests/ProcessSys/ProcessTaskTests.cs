/*
 * Checks a process task's lifecycle. It announces itself when created, gives its result, progress
 * and messages through a handle, and is cancelled when its only handle is released. It refuses
 * calls made out of order and records a failure as an error message. With SetupAfter it runs after
 * another task's handle completes, even when that task failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velletra.Base.ProcessSys;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    /// <summary>
    /// Tests that hook or rely on global listeners (task and pipeline hooks, DebugOutput, loggers)
    /// run alone, one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class GlobalHooks
    {
        /// <summary>
        /// Each ProcessSys test class here joins this collection by name.
        /// </summary>
        public const string Name = "ProcessSys global hooks";
        /// <summary>
        /// Upper bound for every await in these tests, so a stuck task fails the test instead of
        /// hanging it.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    }

    [Collection(GlobalHooks.Name)]
    public class ProcessTaskTests
    {
        [Fact]
        public async Task TaskGivesResultProgressAndMessage_ReleasedTaskIsCancelled()
        {
            var announced = new List<IProcessTask>();
            EventHandler<IProcessTask> hook = (s, t) => announced.Add(t);
            ProcessTaskGlobalHook.NewTaskCreatedEvent += hook;
            try
            {
                var pt = new ProcessTask<int>("Add");
                pt.Setup(async pf =>
                {
                    pf.Progress.UpdateCurrentStep(0.5f);
                    pf.Messages.Info("done");
                    await Task.Yield();
                    return 2 + 3;
                }, new ProgressStep("Add"));
                var h = pt.GenerateHandle();
                await pt.Execute().WaitAsync(GlobalHooks.Timeout);
                Assert.Equal(5, await h.Task);
                Assert.Equal(ProcessTaskState.Completed, pt.ProcessState.Value);
                Assert.Equal("done", Assert.Single(pt.Messages.Messages).message);
                // Overall progress is 1 once the task has completed, though the step was last set
                // to 0.5.
                Assert.Equal(1f, h.Progress.OverallProgress());
                Assert.Contains(pt, announced);

                var slow = new ProcessTask<int>("Slow");
                // SetupWithToken passes the work a cancellation token, which Task.Delay here
                // observes.
                slow.SetupWithToken(async ct => { await Task.Delay(TimeSpan.FromMinutes(5), ct); return 1; }, new ProgressStep("Slow"));
                var sh = slow.GenerateHandle();
                var run = slow.ExecuteParallel();
                // Releasing the only handle cancels the running task, and the token ends its
                // five-minute delay.
                sh.Release();
                await run.WaitAsync(GlobalHooks.Timeout);
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => sh.Task);
                Assert.Equal(ProcessTaskState.Cancelled, slow.ProcessState.Value);
            }
            finally
            {
                ProcessTaskGlobalHook.NewTaskCreatedEvent -= hook;
            }
        }

        [Fact]
        public async Task LifecycleRulesAndFailures()
        {
            var pt = new ProcessTask<int>("Rules");
            // A handle cannot be made before Setup.
            Assert.Throws<ArgumentException>(() => pt.GenerateHandle());
            pt.Setup(() => Task.FromResult(1), new ProgressStep("Rules"));
            Assert.Throws<ArgumentException>(() => pt.Setup(() => Task.FromResult(2), new ProgressStep("Again")));
            // A plain Setup task has no token and no cancel listener.
            Assert.Throws<ArgumentException>(() => pt.Cancel());
            await pt.Execute();
            // A task runs once; a second Execute is refused.
            await Assert.ThrowsAsync<ArgumentException>(() => pt.Execute());

            var failing = new ProcessTask<int>("Failing");
            failing.Setup(pf => Task.FromException<int>(new InvalidOperationException("boom")), new ProgressStep("Failing"));
            var fh = failing.GenerateHandle();
            // Execute itself completes even though the work failed; the exception is carried by
            // the handle's task.
            await failing.Execute();
            await Assert.ThrowsAsync<InvalidOperationException>(() => fh.Task);
            Assert.Equal(ProcessTaskState.Failed, failing.ProcessState.Value);
            Assert.Equal("error", Assert.Single(failing.Messages.Messages).category);

            // SetupAfter waits for the first task, even a failed one, before running.
            var after = new ProcessTask<int>("After");
            after.SetupAfter(fh, pf => Task.FromResult(9), new ProgressStep("After"));
            var ah = after.GenerateHandle();
            await after.Execute().WaitAsync(GlobalHooks.Timeout);
            Assert.Equal(9, await ah.Task);
        }
    }
}
