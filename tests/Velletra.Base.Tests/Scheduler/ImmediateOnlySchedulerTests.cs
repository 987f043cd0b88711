/*
 * ImmediateOnlyScheduler runs an inserted task at once, even one given a 10 s delay. Its
 * CurrentTime counts real elapsed seconds, so 50 ms of sleep reads as at least 0.04.
 */
using System.Threading;
using Velletra.Base.Scheduler;
using Xunit;

namespace Velletra.Base.Tests.Scheduler
{
    public class ImmediateOnlySchedulerTests
    {
        [Fact]
        public void RunsEveryTaskAtOnceAndCountsTimeInSeconds()
        {
            var s = new ImmediateOnlyScheduler();
            int ran = 0;
            s.InsertTask(10, () => ran++);
            s.InsertTaskImmediate(() => ran++);
            Assert.Equal(2, ran);
            Thread.Sleep(50);
            Assert.InRange(s.CurrentTime, 0.04, 10);
        }
    }
}
