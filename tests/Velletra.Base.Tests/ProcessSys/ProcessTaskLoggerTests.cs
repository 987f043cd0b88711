/*
 * Checks the task logger and its reader. Hooked tasks are written to a file as begin, message,
 * progress and end lines, and a reader rebuilds each task with its messages and nested progress
 * steps, either from a finished file or live while the file grows. The tests also cover messages
 * written before a task was hooked, end lines queued before the awaiting caller resumes, partial
 * lines in a live file, and DebugOutput forwarding that stops on unhook.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Velletra.Base.Core;
using Velletra.Base.ProcessSys;
using Velletra.Base.ProcessSys.Logger;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    [Collection(GlobalHooks.Name)]
    public class ProcessTaskLoggerTests
    {
        [Fact]
        public async Task LoggedTaskReadsBack()
        {
            // With no logger hooked, LogTask gives null.
            Assert.Null(LoggerTask.LogTask("nobody listens"));
            var path = Path.GetTempFileName();
            var logger = new ProcessTaskLogger(path);
            try
            {
                logger.HookAllTasks();
                Assert.NotNull(LoggerTask.LogTask("somebody listens"));
                var pt = new ProcessTask<int>("LoggedTask");
                pt.Setup(async pf =>
                {
                    pf.Messages.Info("hello log");
                    // Disposing the pushed step ends it, which gives the inner step its end time.
                    using (pf.Progress.Push(new ProgressStep("InnerStep")))
                    {
                        pf.Progress.UpdateCurrentStep(0.5f);
                        await Task.Yield();
                    }
                    return 1;
                }, new ProgressStep("RootStep"));
                await pt.Execute().WaitAsync(GlobalHooks.Timeout);
                logger.UnhookAllTasks();
            }
            finally
            {
                // Shutdown runs even when the task times out, and the file is read only
                // afterwards.
                logger.Shutdown();
            }

            try
            {
                var reader = new ProcessTaskLogReader();
                await reader.LoadCompleteFile(path).WaitAsync(GlobalHooks.Timeout);
                // Tasks is keyed by task id; the name picks out this task among any others in the
                // file.
                var task = reader.Tasks.Values.Single(t => t.taskName == "LoggedTask");
                Assert.NotNull(task.endTime);
                var root = task.progressRoots.Single(r => r.StepName == "RootStep");
                // The message was written before the inner step was pushed, so it attaches to the
                // root and not to the inner step.
                Assert.Equal("hello log", Assert.Single(root.messageEvents).message);
                var inner = Assert.Single(root.children);
                Assert.Equal("InnerStep", inner.StepName);
                Assert.NotNull(inner.endTime.Value);

                // A live reader sees the same file and stops on Shutdown.
                var live = new ProcessTaskLogReader();
                live.LoadLiveFile(path);
                var deadline = DateTime.UtcNow + GlobalHooks.Timeout;
                // The values are copied before searching, since the live reader keeps filling
                // Tasks while this loop runs.
                while (!live.Tasks.Values.ToList().Any(t => t.taskName == "LoggedTask" && t.endTime != null) && DateTime.UtcNow < deadline)
                    await Task.Delay(20);
                live.Shutdown();
                Assert.Contains(live.Tasks.Values, t => t.taskName == "LoggedTask" && t.endTime != null);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>Runs write against a new logger, shuts it down and reads the file back.</summary>
        static async Task<ProcessTaskLogReader> WriteThenRead(Func<ProcessTaskLogger, Task> write)
        {
            var path = Path.GetTempFileName();
            try
            {
                var logger = new ProcessTaskLogger(path);
                // The file is read only after Shutdown has returned, even when write throws.
                try { await write(logger); }
                finally { logger.Shutdown(); }
                var reader = new ProcessTaskLogReader();
                await reader.LoadCompleteFile(path).WaitAsync(GlobalHooks.Timeout);
                return reader;
            }
            finally
            {
                // The temp file is deleted even when reading fails or times out.
                File.Delete(path);
            }
        }

        [Fact]
        public async Task EndLinesAreQueuedBeforeTheAwaitingCallerGoesOn()
        {
            var reader = await WriteThenRead(async logger =>
            {
                for (int i = 0; i < 5; i++)
                {
                    var pt = new ProcessTask<int>("Ended" + i);
                    pt.Setup(async () => { await Task.Yield(); return i; }, new ProgressStep("Step"));
                    logger.HookTask(pt);
                    // Shutdown follows right after the last await, so every end line has to be
                    // queued by the time Execute completes.
                    await pt.Execute().WaitAsync(GlobalHooks.Timeout);
                }
            });
            Assert.Equal(5, reader.Tasks.Values.Count(t => t.taskName.StartsWith("Ended") && t.endTime != null));
        }

        [Fact]
        public async Task HookTaskLogsMessagesFromBeforeTheHook()
        {
            var reader = await WriteThenRead(async logger =>
            {
                var pt = new ProcessTask<int>("Early");
                pt.Setup(() => Task.FromResult(1), new ProgressStep("Step"));
                // Messages written before HookTask must still reach the log, in their original
                // order.
                pt.Messages.Info("first");
                pt.Messages.Info("second");
                logger.HookTask(pt);
                await pt.Execute().WaitAsync(GlobalHooks.Timeout);
            });
            var task = reader.Tasks.Values.Single(t => t.taskName == "Early");
            Assert.Equal(new[] { "first", "second" }, task.messageEvents.Select(m => m.message));
        }

        [Fact]
        public async Task LiveReaderWaitsForWholeLinesAndEndsOpenStepsAtTheLoggedTime()
        {
            var path = Path.GetTempFileName();
            // A fixed UTC time lets the open step's end be compared exactly.
            var end = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            string Line(ProcessTaskLogEntry e) => e.ToSerializationString() + "\n";
            var bytes = Encoding.UTF8.GetBytes(Line(new ProcessTaskLogEntry { beginTask = new TaskBegin { taskId = 1, timeUtc = end, taskName = "Split" } })
                + Line(new ProcessTaskLogEntry { progress = new ProgressEvent { taskId = 1, timeUtc = end, progressStackString = "Open" } })
                + Line(new ProcessTaskLogEntry { endTask = new TaskEnd { taskId = 1, timeUtc = end } }));
            var live = new ProcessTaskLogReader();
            async Task Until(Func<bool> done)
            {
                var deadline = DateTime.UtcNow + GlobalHooks.Timeout;
                while (!done() && DateTime.UtcNow < deadline)
                    await Task.Delay(20);
            }
            try
            {
                // FileShare.Read lets the live reader open the file while this stream is still
                // writing.
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // The writer has flushed the begin line and the start of the progress line.
                    int cut = Array.IndexOf(bytes, (byte)'\n') + 6;
                    fs.Write(bytes, 0, cut);
                    fs.Flush();
                    live.LoadLiveFile(path);
                    // The begin line has to be read before the rest arrives, so the reader meets
                    // the partial line first.
                    await Until(() => live.Tasks.ContainsKey(1));
                    fs.Write(bytes, cut, bytes.Length - cut);
                }
                await Until(() => live.Tasks[1].endTime != null);
                var open = Assert.Single(live.Tasks[1].progressRoots);
                Assert.Equal("Open", open.StepName);
                // The "Open" step never got its own end, so it is closed at the task's end time.
                Assert.Equal(end, open.endTime.Value);
            }
            finally
            {
                live.Shutdown();
                File.Delete(path);
            }
        }

        [Fact]
        public async Task UnhookStopsDebugOutputForwarding()
        {
            var reader = await WriteThenRead(logger =>
            {
                logger.HookAllTasks();
                DebugOutput.Info("before unhook");
                logger.UnhookAllTasks();
                DebugOutput.Info("after unhook");
                Assert.Null(LoggerTask.LogTask("unhooked"));
                return Task.CompletedTask;
            });
            // Messages forwarded from DebugOutput are filed under task id 0, and only the one
            // written while hooked is there.
            Assert.Equal(new[] { "before unhook" }, reader.Tasks[0].messageEvents.Select(m => m.message));
        }
    }
}
