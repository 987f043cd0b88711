/*
 * Checks a keyed store on top of a process pipeline. Requests for the same key share one Process
 * run and one result, and Release is called once, when the last handle is released. Flush cancels
 * unfinished work and forgets its keys, so an old handle can no longer affect a newer entry.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.ProcessSys;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    [Collection(GlobalHooks.Name)]
    public class ProcessPipelineStoreTests
    {
        /// <summary>
        /// Counts Process calls, records each Release, and holds every Process run until Gate is
        /// set.
        /// </summary>
        class Store : ProcessPipelineStore<int, string>
        {
            public int Processed;
            public List<(int, string)> Released = new List<(int, string)>();
            public TaskCompletionSource<bool> Gate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public Store(ProcessPipeline<string> p) : base(p) { }
            protected override ProgressStep DescribeTask(int k, string d) => new ProgressStep("Make " + k, d);
            protected override async Task<string> Process(int k, IProcessFeedback pf)
            {
                Interlocked.Increment(ref Processed);
                // Waiting with the feedback's token lets Flush cancel a run still held by the
                // gate.
                await Gate.Task.WaitAsync(pf.CancelToken);
                return "v" + k;
            }
            protected override void Release(int k, string v) { lock (Released) Released.Add((k, v)); }
        }

        [Fact]
        public async Task SharesOneResultPerKeyAndReleasesItOnce()
        {
            Assert.False(ProcessTaskGlobalHook.AreThereAnyListeners());
            var pipeline = new ProcessPipeline<string>(2);
            pipeline.BeginIssuing();
            var store = new Store(pipeline);
            var h1 = store.Request(7, "first");
            var h2 = store.Request(7, "second");
            store.Gate.SetResult(true);
            Assert.Equal("v7", await h1.Task.WaitAsync(GlobalHooks.Timeout));
            Assert.Equal("v7", await h2.Task.WaitAsync(GlobalHooks.Timeout));
            Assert.Equal(1, store.Processed);
            h1.Release();
            // Only one of the two handles has been released, so the shared value is kept.
            Assert.Empty(store.Released);
            h2.Release();
            Assert.Equal(new[] { (7, "v7") }, store.Released);

            // The key was forgotten, so a new request computes afresh; Flush cancels unfinished work.
            var store2 = new Store(pipeline);
            var h3 = store2.Request(8, "third");
            store2.Flush();
            await Assert.ThrowsAnyAsync<System.OperationCanceledException>(() => h3.Task.WaitAsync(GlobalHooks.Timeout));
            // store's Gate is already set, so this second run of key 7 finishes at once and
            // Processed becomes 2.
            var h4 = store.Request(7, "again");
            Assert.Equal("v7", await h4.Task.WaitAsync(GlobalHooks.Timeout));
            Assert.Equal(2, store.Processed);
            h4.Release();

            // An old handle released after a Flush leaves the key's new entry and its result alone.
            var store3 = new Store(pipeline);
            var old = store3.Request(5, "old");
            store3.Flush();
            var renewed = store3.Request(5, "new");
            store3.Gate.SetResult(true);
            Assert.Equal("v5", await renewed.Task.WaitAsync(GlobalHooks.Timeout));
            old.Release();
            Assert.Empty(store3.Released);
            // A further request still gets the renewed entry's task, so the old release removed
            // nothing.
            Assert.Same(renewed.Task, store3.Request(5, "shared").Task);
        }
    }
}
