using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.ProcessSys;
using Xunit;

namespace Velletra.Base.Tests.Core
{
    /// <summary>
    /// Tests that listen on DebugOutput's static event or swap Console/Trace output share this collection.
    /// Other tests may write to DebugOutput at any time, so every test uses categories of its own. The
    /// collection runs alone, so its floods of messages reach no other test's listener.
    /// </summary>
    [CollectionDefinition("DebugOutput", DisableParallelization = true)]
    public class DebugOutputCollection { }

    [Collection("DebugOutput")]
    public class DebugOutputTests
    {
        /// <summary>
        /// Out holds DebugOutput's lock while handlers run, so once this returns no handler removed
        /// before it is still running.
        /// </summary>
        static void Barrier() => DebugOutput.Out("barrier9", "");

        static bool Listens(object target) =>
            ((Delegate)typeof(DebugOutput).GetField(nameof(DebugOutput.MessageEvent), BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                ?.GetInvocationList().Any(d => d.Target == target) ?? false;

        [Fact]
        public void MemoryLoggerKeepsTheNewestLinesOfItsCategories()
        {
            var mem = new DebugOutputMemoryLogger(2);
            mem.LogCategory("c");
            mem.LogCategories("g9a", "g9b");
            try
            {
                foreach (var m in new[] { "1", "2", "3" })
                    DebugOutput.Out("c", m);
                DebugOutput.Out("g9a", "x");
                DebugOutput.Out("g9b", "y");
                DebugOutput.Out("g9a", "z");
            }
            finally { mem.Shutdown(); }
            Assert.Equal(new[] { "2", "3" }, mem.GetLog("c"));
            var last = new List<string>();
            mem.ForEachLastEntry("c", 1, last.Add);
            Assert.Equal(new[] { "3" }, last);
            Assert.Equal(new[] { "y", "z" }, mem.GetLog("g9b"));
            Assert.Null(mem.GetLog("none9"));
        }

        [Fact]
        public void LevelsStackingAndTheMessageWriterSendUnderTheirCategories()
        {
            var seq = new DebugOutputAllToSequence();
            IMessageWriter w = new DebugOutputMessageWriter();
            try
            {
                DebugOutput.Info("i9"); DebugOutput.Warning("w9"); DebugOutput.Error("e9");
                DebugOutput.DOut("d9", "dout");
                w.Out("mw9", "out"); w.Info("mi9"); w.Error("me9", new Exception());
                using (StackedDebugOutput.PushOut("st9", "outer"))
                {
                    StackedDebugOutput.Out("st9", "inner");
                    StackedDebugOutput.TOut("st9", "traced");
                }
                StackedDebugOutput.Out("st9", "after");
                StackedDebugOutput.TOut("st9", "dropped");
            }
            finally { seq.Shutdown(); Barrier(); }
            var got = seq.Sequence.ToList();
            foreach (var (c, m) in new[] { ("info", "i9"), ("warning", "w9"), ("error", "e9"), ("mw9", "out"), ("info", "mi9"), ("error", "me9") })
                Assert.Contains(Pair.Make(c, m), got);
#if DEBUG
            Assert.Contains(Pair.Make("d9", "dout"), got);
#endif
            Assert.Equal(new[] { "outer", "\tinner", "\ttraced", "} st9", "after" }, got.Where(p => p.A == "st9").Select(p => p.B));

            // Threads pushing and popping categories of their own share one depth table.
            Exception failed = null;
            var threads = new[] { "p9a", "p9b", "p9c", "p9d" }.Select(t => new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 20000; i++)
                        StackedDebugOutput.PushOut(t + i, "").Dispose();
                }
                catch (Exception e) { failed = e; }
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            Assert.Null(failed);
            var depths = (IDictionary<string, int>)typeof(StackedDebugOutput).GetField("StackDepth", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(80000, depths.Count(p => p.Key.StartsWith("p9") && p.Value == 0));
        }

        [Fact]
        public void EachSinkPrintsWhatItIsSetToPrint()
        {
            var oldOut = Console.Out;
            var con = new StringWriter();
            var dbg = new StringWriter();
            var listener = new TextWriterTraceListener(dbg);
            Console.SetOut(con);
            Trace.Listeners.Add(listener);
            var toCon = new DebugOutputToConsole(); toCon.PrintCategory("s9a");
            var both = new DebugOutputToConsoleAndDebug(); both.PrintCategory("s9b");
            var toDbg = new DebugOutputToSystemDebug(); toDbg.PrintCategory("s9c");
            var allCon = new DebugOutputAllToConsole();
            var allDbg = new DebugOutputAllToSystemDebug();
            try
            {
                DebugOutput.Out("s9a", "m");
                DebugOutput.Out("s9b", "m");
                DebugOutput.Out("s9c", "m");
            }
            finally
            {
                toCon.Shutdown(); both.Shutdown(); toDbg.Shutdown(); allCon.Shutdown(); allDbg.Shutdown();
                Barrier();
                Console.SetOut(oldOut);
                Trace.Listeners.Remove(listener);
                listener.Flush();
            }
            int Count(StringWriter sw, string cat) => Regex.Matches(sw.ToString(), cat + ":\tm").Count;
            // Each category reaches its own sink and the print-all sink.
            Assert.Equal((2, 2, 1), (Count(con, "s9a"), Count(con, "s9b"), Count(con, "s9c")));
            Assert.Equal((1, 2, 2), (Count(dbg, "s9a"), Count(dbg, "s9b"), Count(dbg, "s9c")));
        }

        [Fact]
        public void FileLoggerWritesItsCategoriesToItsFile()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "old\n");
                var log = new DebugOutputLogger(path, appendToExistingFile: true);
                log.LogCategory("f9");
                Assert.Throws<ArgumentException>(() => log.LogCategory("f9"));
                DebugOutput.Out("f9", "one");
                DebugOutput.Out("other9", "no");
                log.Shutdown();
                DebugOutput.Out("f9", "late");
                var lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Equal("old", lines[0]);
                Assert.EndsWith("\tf9:\tone", lines[1]);

                new DebugOutputLogger(path).Shutdown();
                Assert.Equal(0, new FileInfo(path).Length);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ThreadedRelayDeliversOnItsThreadAndDisposesCleanly()
        {
            var relay = new DebugOutputThreadedMessages();
            var got = new BlockingCollection<string>();
            Thread relayThread = null;
            relay.MessageEvent += (c, m) => { if (c == "r9") { relayThread = Thread.CurrentThread; got.Add(m); } };
            DebugOutput.Out("r9", "hello");
            Assert.True(got.TryTake(out var msg, 5000));
            Assert.Equal("hello", msg);
            Assert.Equal("DebugOutput Parallel Thread", relayThread.Name);
            Assert.True(Listens(relay));
            relay.Dispose();
            Assert.True(relayThread.Join(5000));
            Assert.False(Listens(relay));
            relay.Dispose();
        }
    }
}
