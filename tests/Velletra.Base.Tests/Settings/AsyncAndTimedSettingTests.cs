/*
 * Tests settings whose values change over time. AwaitPredicate resolves with the first value
 * passing a test. PolledSetting calls a function each scheduler period until disposed. The async
 * translating settings apply translated results and keep only the latest. The time-since adapters
 * render text from a DateTime setting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velletra.Base.Core;
using Velletra.Base.Scheduler;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class AsyncAndTimedSettingTests
    {
        [Fact]
        public void AwaitPredicateCompletesWithTheFirstPassingValue()
        {
            var s = new Setting<int>(1);
            // The value 1 fails the test, so the task waits. 2 also fails, and 3 completes it with
            // 3.
            var task = s.AwaitPredicate(x => x > 2);
            s.Value = 2;
            Assert.False(task.IsCompleted);
            s.Value = 3;
            Assert.Equal(3, task.Result);
            // The value is 1 before subscribing and 3 once the handler is added. AwaitPredicate
            // still completes at once with 3, so it must check the value again after subscribing.
            var early = new ChangesWhenHooked().AwaitPredicate(x => x > 2);
            Assert.True(early.IsCompletedSuccessfully);
            Assert.Equal(3, early.Result);
        }

        // Its value changes as a handler is added, as when another thread sets it between
        // AwaitPredicate's first check and its subscription.
        private class ChangesWhenHooked : IReadonlySetting<int>
        {
            public int Value { get; private set; } = 1;
            public string Identifier => null;
            public event SettingChangeEvent<int> ChangedEvent { add { Value = 3; } remove { } }
        }

        [Fact]
        public void PolledSettingPollsOncePerPeriodUntilDisposed()
        {
            var scheduler = new ManualOnlyScheduler();
            int polls = 0;
            var polled = new PolledSetting<int>(scheduler, 1f, () => ++polls);
            var seen = new List<int>();
            polled.ChangedEvent += (n, o) => seen.Add(n);
            scheduler.UpdateToTime(1.0);
            scheduler.UpdateToTime(2.0);
            polled.Dispose();
            scheduler.UpdateToTime(3.0);
            // polls is 3 while only 2 and 3 were seen. The first call, giving 1, happens before
            // any update, and the update at 3.0 after Dispose adds none.
            Assert.Equal(new[] { 2, 3 }, seen);
            Assert.Equal(3, polls);
        }

        [Fact]
        public void AsyncTranslationsFollowTheSourceIncludingItsDefault()
        {
            var s = new Setting<int>(0);
            var lazy = new AsyncLazyTranslatingSetting<int, int>(s, x => Task.FromResult(x + 1));
            // The lazy setting already holds the translation of the source's initial 0, which is 0
            // + 1 = 1.
            Assert.Equal(1, lazy.Value);
            var doubled = new AsyncTranslatingSetting<int, int>(s, x => Task.FromResult(x * 2));
            var log = new List<int>();
            using (doubled.Hook(v => log.Add(v)))
            using (lazy.Hook(v => log.Add(v))) { s.Value = 3; }
            // One change to 3 logs doubled's 3 * 2 = 6 and then lazy's 3 + 1 = 4.
            Assert.Equal(new[] { 6, 4 }, log);
        }

        // Runs off the test's sync context, so each result applies as its translation completes.
        [Fact]
        public void AsyncTranslationsKeepOnlyTheLatestResult() => Task.Run(() =>
        {
            var s = new Setting<int>(0);
            var lazyRuns = new Dictionary<int, TaskCompletionSource<int>>();
            var eagerRuns = new Dictionary<int, TaskCompletionSource<int>>();
            // Each call stores a pending completion under its input, so the test decides when and
            // in what order translations finish.
            Func<int, Task<int>> Pending(Dictionary<int, TaskCompletionSource<int>> runs) =>
                x => (runs[x] = new TaskCompletionSource<int>()).Task;
            var lazy = new AsyncLazyTranslatingSetting<int, int>(s, Pending(lazyRuns));
            var eager = new AsyncTranslatingSetting<int, int>(s, Pending(eagerRuns));
            using (lazy.Hook(v => { }))
            using (eager.Hook(v => { }))
            {
                s.Value = 1;
                s.Value = 2;
                lazyRuns[2].SetResult(20);
                eagerRuns[2].SetResult(20);
                // The result for 1 finishes after the one for 2 and is dropped, so both settings
                // stay at 20.
                lazyRuns[1].SetResult(10);
                eagerRuns[1].SetResult(10);
            }
            Assert.Equal(20, lazy.Value);
            Assert.Equal(20, eager.Value);
            s.Value = 3;
            // The eager setting keeps 20 until the translation of 3 completes, then reads 30.
            Assert.Equal(20, eager.Value);
            eagerRuns[3].SetResult(30);
            Assert.Equal(30, eager.Value);
        }).GetAwaiter().GetResult();

        [Fact]
        public void TimeSinceTextsFollowTheTimeSetting()
        {
            var time = new Setting<DateTime>(DateTimeCache.UtcNow - TimeSpan.FromDays(3));
            var plain = new TimeSincePrettyAdapterSetting(new ManualOnlyScheduler(), time);
            var polled = new TimeSincePolledPrettyAdapterSetting(new ManualOnlyScheduler(), time);
            // Value renders the elapsed time as text such as "3 days". Changing the source updates
            // both adapters without any scheduler update.
            Assert.StartsWith("3 days", plain.Value);
            time.Value = DateTimeCache.UtcNow - TimeSpan.FromHours(5);
            Assert.StartsWith("5 hours", plain.Value);
            Assert.StartsWith("5 hours", polled.Value);
            plain.Dispose();
            polled.Dispose();
        }
    }
}
