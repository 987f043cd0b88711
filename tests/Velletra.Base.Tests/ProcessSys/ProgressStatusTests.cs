/*
 * Checks progress tracking. Nested steps map their local progress into the parent's span, the step
 * stack string follows pushes and pops, and overall progress stays put when steps are popped.
 * Progress updates reach DebugOutput, an outer task can follow an inner task's messages and
 * progress while awaiting it, and a snapshot delegate reports selected progress values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velletra.Base.Core;
using Velletra.Base.Math;
using Velletra.Base.ProcessSys;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    [Collection(GlobalHooks.Name)]
    public class ProgressStatusTests
    {
        [Fact]
        public void NestedStepsGiveOverallProgressAndStack_PopNeverGoesBack()
        {
            var lines = new List<string>();
            // Only lines with the category given to Setup below are kept.
            DebugOutput.MessageEventDelegate listen = (c, m) => { if (c == "progress") lines.Add(m); };
            DebugOutput.MessageEvent += listen;
            try
            {
                var ps = new ProgressStatus();
                ProgressToDebugOutput.Setup(ps, "progress");
                // An observable value that is rewritten on each push and pop, joined with " > ".
                var stack = ps.StepStackString(" > ");
                var a = ps.Push(new ProgressStep("A", "", new Span(0, 0.5f)));
                var b = ps.Push(new ProgressStep("B", "", new Span(0.5f, 1)));
                ps.UpdateCurrentStep(0.5f);
                // B is at 0.5 of its span 0.5–1 inside A, so A is at 0.75; A covers 0–0.5 overall,
                // so 0.75 × 0.5 = 0.375.
                Assert.Equal(0.375f, ps.OverallProgress(), 4);
                Assert.Equal("A > B", stack.Value);
                var snap = ps.ProgressSnapshot();
                Assert.Equal(("B", "A > B"), (snap.currentTask, snap.progressStackString));
                Assert.Contains(lines, l => l.EndsWith("\tA > B"));

                ps.UpdateCurrentStep(1f);
                // B at its end puts A at 1, which is 0.5 overall.
                Assert.Equal(0.5f, ps.OverallProgress(), 4);
                b.Dispose();
                Assert.Equal(0.5f, ps.OverallProgress(), 4);
                Assert.Equal("A", stack.Value);
                a.Dispose();
                // Popping a step keeps the progress it reached instead of going back to the
                // parent's earlier value.
                Assert.Equal(0.5f, ps.OverallProgress(), 4);
            }
            finally
            {
                DebugOutput.MessageEvent -= listen;
            }
        }

        [Fact]
        public void SnapshotSettingSnapsToItsStep()
        {
            var seen = new List<float>();
            var pf = ProcessFeedbackFactory.DelegatePer20(s => seen.Add(s.overallProgress));
            pf.Progress.Push(new ProgressStep("Work"));
            pf.Progress.UpdateCurrentStep(0.55f);
            pf.Progress.UpdateCurrentStep(0.6f);
            Assert.Equal(0.6f, seen[seen.Count - 1], 3);
            Assert.Equal(0f, seen[0], 3);
            // The first report, 0, comes from the push; 0.6 is passed on, while 0.55 never appears
            // among the reports.
            Assert.DoesNotContain(0.55f, seen);
        }

        [Fact]
        public async Task OuterTaskFollowsInnerTask()
        {
            var gate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var inner = new ProcessTask<int>("Inner");
            inner.Setup(async pf =>
            {
                pf.Messages.Info("early");
                await gate.Task;
                pf.Messages.Warning("late");
                pf.Progress.UpdateCurrentStep(0.5f);
                return 7;
            }, new ProgressStep("Inner"));
            var ih = inner.GenerateHandle();
            var runInner = inner.Execute();

            var outer = new ProcessTask<int>("Outer");
            // The outer work follows the inner handle's messages and progress and returns its
            // result.
            outer.Setup(pf => pf.FollowMessagesAndProgressOfAndAwait(ih, 0), new ProgressStep("Outer"));
            var oh = outer.GenerateHandle();
            var runOuter = outer.ExecuteParallel();
            // The outer task shows the inner step's name once it follows; only then may "late" come.
            var deadline = DateTime.UtcNow + GlobalHooks.Timeout;
            while (outer.Progress.CurrentStepMessage != "Inner" && DateTime.UtcNow < deadline)
                await Task.Delay(5);
            gate.SetResult(true);
            await Task.WhenAll(runInner, runOuter).WaitAsync(GlobalHooks.Timeout);
            Assert.Equal(7, await oh.Task);
            // "early" was written before the outer task started following, yet it is copied as
            // well.
            Assert.Equal(new[] { "early", "late" }, outer.Messages.Messages.Select(m => m.message));
        }
    }
}
