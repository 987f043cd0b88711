/*
 * Exercises ManualOnlyScheduler, whose time moves only through UpdateToTime. Tasks fire once the
 * given time reaches their delay, and removed tasks never fire. Tasks due together run in
 * insertion order, with immediate ones first. Tasks queued from inside an update wait for the next
 * one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Velletra.Base.Scheduler;
using Xunit;

namespace Velletra.Base.Tests.Scheduler
{
    public class ManualOnlySchedulerTests
    {
        [Fact]
        public void RunsATaskOnlyOnceTimeReachesItAndNeverARemovedOne()
        {
            var s = new ManualOnlyScheduler();
            var ran = new List<string>();
            s.InsertTask(1.0, () => ran.Add("timed"));
            // InsertTask returns what RemoveTask takes; removing before any update means "removed"
            // never appears, even at time 5.0.
            s.RemoveTask(s.InsertTask(1.0, () => ran.Add("removed")));
            s.UpdateToTime(0.5);
            Assert.Empty(ran);
            s.UpdateToTime(1.0);
            s.UpdateToTime(5.0);
            Assert.Equal(new[] { "timed" }, ran);
        }

        [Fact]
        public void ImmediatesRunFirstAndFollowUpsWaitForTheNextUpdate()
        {
            var s = new ManualOnlyScheduler();
            var ran = new List<string>();
            s.InsertTask(0.5, () =>
            {
                ran.Add("a");
                s.InsertTaskImmediate(() => ran.Add("a-imm"));
                // Queued while the update to 1.0 runs, so it is absent after that update and
                // appears only after the update to 1.2.
                s.InsertTask(0.2, () => ran.Add("later"));
            });
            s.InsertTask(0.5, () => ran.Add("b"));
            // A zero delay counts as immediate, so "imm" runs before "a" and "b" although it was
            // inserted last. "a-imm", queued by "a", still runs in the same update before "b".
            s.InsertTask(0, () => ran.Add("imm"));
            s.UpdateToTime(1.0);
            Assert.Equal(new[] { "imm", "a", "a-imm", "b" }, ran);
            s.UpdateToTime(1.2);
            Assert.Equal("later", ran[^1]);
        }

        [Fact]
        public void AThrowingTaskIsReportedAndTheOthersStillRun()
        {
            var s = new ManualOnlyScheduler();
            Exception seen = null;
            s.ExceptionOccured += (e, msg) => seen = e;
            bool after = false;
            s.InsertTask(0.5, () => throw new InvalidOperationException("boom"));
            // Runs after the throwing task in the same update. The thread calling UpdateToTime
            // passes ThrowIfNotInSchedulerThread, while any other thread gets
            // ApplicationException.
            s.InsertTask(0.5, () => { s.ThrowIfNotInSchedulerThread(); after = true; });
            s.UpdateToTime(1.0);
            Assert.IsType<InvalidOperationException>(seen);
            Assert.True(after);
            Exception other = null;
            var thread = new Thread(() => other = Record.Exception(s.ThrowIfNotInSchedulerThread));
            thread.Start();
            Assert.True(thread.Join(5000));
            Assert.IsType<ApplicationException>(other);
        }
    }
}
