/*
 * Checks that a pipeline announces itself when built, starts queued tasks by priority and runs no
 * more than its parallelism at once. It also passes over tasks whose handles were all released or
 * that already ran outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.ProcessSys;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    [Collection(GlobalHooks.Name)]
    public class ProcessPipelineTests
    {
        /// <summary>
        /// Builds a task that runs work, waits 20 ms and returns 1.
        /// </summary>
        static ProcessTask<int> Job(string name, Action work)
        {
            var pt = new ProcessTask<int>(name);
            pt.Setup(async pf => { work(); await Task.Delay(20); return 1; }, new ProgressStep(name));
            return pt;
        }

        [Fact]
        public async Task RunsByPriorityWithinParallelism()
        {
            var announced = new List<IProcessPipeline>();
            // The hook is attached only around the constructor, so the announcement must happen
            // during construction.
            EventHandler<IProcessPipeline> hook = (s, p) => announced.Add(p);
            ProcessPipelineGlobalHook.NewPipelineCreatedEvent += hook;
            var pipeline = new ProcessPipeline<int>(2, runInThreadPool: false, pipelineName: "Prio");
            ProcessPipelineGlobalHook.NewPipelineCreatedEvent -= hook;
            Assert.Contains(pipeline, announced);

            var started = new List<int>();
            int running = 0, maxRunning = 0;
            var handles = new List<IProcessTaskHandle<int>>();
            for (int p = 0; p < 5; p++)
            {
                // The for variable is shared by all iterations, so each closure needs its own
                // copy.
                int prio = p;
                var pt = new ProcessTask<int>("P" + p);
                pt.Setup(async pf =>
                {
                    // Counts tasks running at once under the same lock that guards started.
                    lock (started) { started.Add(prio); maxRunning = System.Math.Max(maxRunning, ++running); }
                    await Task.Delay(30);
                    lock (started) running--;
                    return prio;
                }, new ProgressStep("P" + p));
                handles.Add(pt.GenerateHandle());
                pipeline.Enqueue(pt, prio);
            }
            Assert.Equal(5, pipeline.Queue.Count);
            // Awaited from before the start, since the count may reach 0 on another thread at any time.
            var drained = pipeline.IncompleteTasks.AwaitPredicate(n => n == 0);
            // All five were queued before issuing began, so the start order reflects priority
            // alone: 4, 3, 2, 1, 0.
            pipeline.BeginIssuing();
            await Task.WhenAll(handles.Select(h => h.Task)).WaitAsync(GlobalHooks.Timeout);
            await drained.WaitAsync(GlobalHooks.Timeout);
            Assert.Equal(new[] { 4, 3, 2, 1, 0 }, started);
            Assert.True(maxRunning <= 2);
            Assert.Empty(pipeline.Live);
        }

        [Fact]
        public async Task SkipsReleasedAndStaleQueuedTasks()
        {
            var pipeline = new ProcessPipeline<int>(1);
            var ran = new List<string>();
            // Run directly while queued, so it is no longer Ready when the pipeline reaches it.
            var stale = Job("stale", () => ran.Add("stale"));
            pipeline.Enqueue(stale);
            await stale.Execute();
            pipeline.BeginIssuing();
            var released = Job("released", () => ran.Add("released"));
            // Its only handle is released before it is queued, so the pipeline cancels it instead
            // of running it.
            released.GenerateHandle().Release();
            pipeline.Enqueue(released);
            var later = Job("later", () => ran.Add("later"));
            var lh = later.GenerateHandle();
            pipeline.Enqueue(later);
            var drained = pipeline.IncompleteTasks.AwaitPredicate(n => n == 0);
            Assert.Equal(1, await lh.Task.WaitAsync(GlobalHooks.Timeout));
            Assert.Equal(ProcessTaskState.Cancelled, released.ProcessState.Value);
            // stale ran once through the direct Execute and was not run again by the pipeline.
            Assert.Equal(new[] { "stale", "later" }, ran);
            await drained.WaitAsync(GlobalHooks.Timeout);
        }
    }
}
