/*
 * Checks a task sequence that runs queued work one entry at a time, with or without a manually
 * advanced scheduler. Entries run in order even when a later one is ready first, and queuing a
 * purpose that is already waiting drops the waiting entry and cancels its caller. A failure
 * reaches its own caller without stalling the queue, and work queued from a cancelled caller still
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velletra.Base.ProcessSys;
using Velletra.Base.Scheduler;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    [Collection(GlobalHooks.Name)]
    public class TaskSequenceTests
    {
        // Runs the scheduler's queued work until the task ends, within the timeout.
        static async Task Pump(ManualOnlyScheduler sched, Task until)
        {
            var deadline = DateTime.UtcNow + GlobalHooks.Timeout;
            while (!until.IsCompleted && DateTime.UtcNow < deadline)
            {
                // With no scheduler this only waits; with one, each pass moves its clock 0.01
                // ahead so queued work can run.
                sched?.UpdateToTime(sched.CurrentTime + 0.01);
                await Task.Delay(5);
            }
            // Rethrows the task's error, or throws a timeout if the deadline passed first.
            await until.WaitAsync(TimeSpan.FromMilliseconds(1));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task RunsInStrictOrder(bool withScheduler)
        {
            var sched = withScheduler ? new ManualOnlyScheduler() : null;
            var seq = new TaskSequence(sched);
            var list = new List<int>();
            var gate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            seq.Next(async () => { await gate.Task; lock (list) list.Add(1); });
            var second = seq.NextAwaitable(async () => { lock (list) list.Add(2); await Task.Yield(); return 2; });
            Assert.Equal(2, seq.QueueLength.Value);
            // Pumping for 50 ms with the first entry still blocked shows that the second, though
            // ready, does not jump ahead.
            await Pump(sched, Task.Delay(50));
            Assert.Empty(list);
            gate.SetResult(true);
            await Pump(sched, second);
            await Pump(sched, seq.AwaitQueueComplete());
            Assert.Equal(new[] { 1, 2 }, list);
            Assert.Equal(0, seq.QueueLength.Value);
        }

        [Fact]
        public async Task RepeatedPurposeDropsQueuedEntry()
        {
            var seq = new TaskSequence();
            var gate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The blocked "live" entry keeps both "p" entries waiting in the queue.
            seq.Next("live", () => gate.Task);
            var dropped = seq.NextAwaitable("p", () => Task.FromResult(1));
            var kept = seq.NextAwaitable("p", () => Task.FromResult(2));
            // Live plus kept: the first "p" entry was already dropped.
            Assert.Equal(2, seq.QueueLength.Value);
            gate.SetResult(true);
            Assert.Equal(2, await kept.WaitAsync(GlobalHooks.Timeout));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => dropped.WaitAsync(GlobalHooks.Timeout));

            // A failing entry reaches its caller and does not stall the queue.
            var failing = seq.NextAwaitable(() => Task.FromException<int>(new InvalidOperationException()));
            var after = seq.NextAwaitable(() => Task.FromResult(3));
            await Assert.ThrowsAsync<InvalidOperationException>(() => failing.WaitAsync(GlobalHooks.Timeout));
            Assert.Equal(3, await after.WaitAsync(GlobalHooks.Timeout));

            // A dropped entry's caller that queues more work as it is cancelled leaves the newer call intact.
            await Task.Run(async () =>
            {
                var gate2 = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Task<int> requeued = null;
                seq.Next("live", () => gate2.Task);
                async Task Caller()
                {
                    try { await seq.NextAwaitable("p", () => Task.FromResult(1)); }
                    catch (OperationCanceledException) { requeued = seq.NextAwaitable("r", () => Task.FromResult(7)); }
                }
                var caller = Caller();
                // This newer "p" drops the caller's entry, which triggers the requeue above.
                var newer = seq.NextAwaitable("p", () => Task.FromResult(2));
                gate2.SetResult(true);
                Assert.Equal(2, await newer.WaitAsync(GlobalHooks.Timeout));
                await caller.WaitAsync(GlobalHooks.Timeout);
                // The entry queued during cancellation runs too.
                Assert.Equal(7, await requeued.WaitAsync(GlobalHooks.Timeout));
            });
        }
    }
}
