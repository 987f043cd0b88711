/*
 * Checks how progress reporters turn nested stages into one overall fraction, and how a
 * debug-output reporter logs its final percentage. Both tests capture every report in a list or
 * memory log and compare it with the expected sequence. xUnit does not run classes in the same
 * "DebugOutput" collection in parallel with each other, which matters because the second test
 * attaches a logger to shared debug output.
 */
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Core;
using Xunit;

namespace Velletra.Base.Tests.Core
{
    [Collection("DebugOutput")]
    public class ProgressReportTests
    {
        [Fact]
        public void TwoStagesWithTwoDisposedChildrenReportZeroHalfAndOne()
        {
            var reports = new List<float>();
            // The callback receives title, fraction and message, and only the fraction is kept.
            // The last argument gives two stages, so three reports appear: 0, 0.5 after the first
            // stage, then 1 when the root is disposed.
            var root = new DelegatedProgressReporter("job", (t, p, m) => reports.Add(p), 2);
            using (root.Push("a", 1)) { }
            using (root.Push("b", 1)) { }
            root.Dispose();
            Assert.Equal(new[] { 0f, 0.5f, 1f }, reports);
        }

        [Fact]
        public void ProgressAndPushAmountMapIntoTheParentsSlice()
        {
            var reports = new List<(float, string)>();
            var root = new DelegatedProgressReporter("job", (t, p, m) => reports.Add((p, m)), 4);
            // With 4 units, one unit gives 0.25, and the null message is reported as the root's
            // title "job". The child then spans 2 of the 4 units after that point, so its 1 of 2
            // gives (1 + 1) / 4 = 0.5.
            root.Progress(null, 1);
            using (var child = root.PushAmount(null, 2, 2))
                child.Progress("half", 1);
            Assert.Equal(new[] { (0.25f, "job"), (0.5f, "half") }, reports);

            var mem = new DebugOutputMemoryLogger(10);
            mem.LogCategory("progress");
            try
            {
                using (var r = new DebugOutputProgressReporter("p9"))
                    r.Progress(null, 0);
            }
            finally { mem.Shutdown(); DebugOutput.Out("barrier9", ""); }
            // The reporter only ever reported 0, so the 100% line must come from its disposal.
            Assert.Contains(mem.GetLog("progress"), l => l.EndsWith(":100%:p9"));
        }
    }
}
