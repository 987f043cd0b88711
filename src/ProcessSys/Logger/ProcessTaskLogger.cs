/*
 * Writes process-task log lines to a file from one background thread. Callers on any thread push
 * entries onto a concurrent queue and signal an event, and the thread drains the queue in batches,
 * writing and flushing each batch. Hooked tasks get ids from 1 upward, and id 0 is kept for global
 * debug messages. Each task's messages and progress changes become entries until the task
 * completes. Shutdown nulls the queue field so that later pushes are dropped, then wakes the
 * thread for a final drain and waits up to ten seconds for it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.Core;
using Velletra.Base.Settings;

namespace Velletra.Base.ProcessSys.Logger
{
	public class ProcessTaskLogger
	{
		private ConcurrentQueue<ProcessTaskLogEntry> writeQueue = new ConcurrentQueue<ProcessTaskLogEntry>();
		/// <summary>
		/// Manual reset: the writer resets it before draining, so a push during a drain leaves it
		/// set for another round.
		/// </summary>
		private ManualResetEvent dataTrigger = new ManualResetEvent(false);
		private Thread writeThread;
		
		private string outPath;
		
		private int nextTaskId;
		
		public ProcessTaskLogger(string outLog)
		{
			outPath = outLog;
			 
			// The thread is handed the queue, since Shutdown may clear the field before it starts.
			var wq = writeQueue;
			writeThread = new Thread(() => LogOutputThread(wq));
			writeThread.Start();
			
			// Id 0 is kept for this entry and for debug messages, since HookTask's ids start at 1.
			Push(new ProcessTaskLogEntry() { beginTask = new TaskBegin() { taskId = 0, timeUtc = DateTimeCache.UtcNow, taskName = "Global Messaging" }});
		}

		public void HookAllTasks()
		{
			// Each call adds another subscription, so calling this twice logs every event twice;
			// UnhookAllTasks removes one.
			ProcessTaskGlobalHook.NewTaskCreatedEvent += ProcessTaskGlobalHookOnNewTaskCreatedEvent;
			
			DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		private void DebugOutput_MessageEvent(string category, string message)
		{
			var d = new ProcessTaskLogEntry();

			d.message = new MessageEvent()
					            {
						            category = category,
						            message = message,
						            timeUtc = DateTimeCache.UtcNow,
						            taskId = 0,
						            threadSource = Thread.CurrentThread?.Name ?? Thread.CurrentThread?.ManagedThreadId.ToString() ?? "",
					            };
			
			Push(d);
		}

		public void UnhookAllTasks()
		{
			ProcessTaskGlobalHook.NewTaskCreatedEvent -= ProcessTaskGlobalHookOnNewTaskCreatedEvent;
			
			DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}
		
		private void ProcessTaskGlobalHookOnNewTaskCreatedEvent(object sender, IProcessTask e)
		{ HookTask(e); }
		
		public void HookTask(IProcessTask pt)
		{
			// Interlocked keeps ids unique across threads; the first hooked task gets 1.
			var taskId = Interlocked.Add(ref nextTaskId, 1);
			
			
			Push(new ProcessTaskLogEntry() { beginTask = new TaskBegin() { taskId = taskId, timeUtc = DateTimeCache.UtcNow, taskName = pt.ProcessName}});

			var messageBind = pt.Messages.Messages.BindListSequence(mr =>
			{
				var d = new ProcessTaskLogEntry();

				d.message = new MessageEvent()
				            {
					            category = mr.category,
					            message = mr.message,
					            sourceLocation = mr.sourceLocation,
					            originatingExceptionMessage = mr.originatingException?.Message ?? "-",
					            originatingStack = mr.originatingStack,
					            timeUtc = mr.timeUtc,
					            taskId = taskId,
					            threadSource = mr.threadSource?.Name ?? (mr.threadSource == null ? "Null Thread" : mr.threadSource.ManagedThreadId.ToString()),
				            };
				
				Push(d);
			});
			
			// Each new progress snapshot becomes an entry stamped with the logger's current time,
			// not the snapshot's.
			var progressBind = pt.Progress.ProgressSnapshotSetting(0).Bind(ps =>
			{
				var d = new ProcessTaskLogEntry();

				d.progress = new ProgressEvent()
				            {
					            timeUtc = DateTimeCache.UtcNow,
					            taskId = taskId,
					            overallProgress = ps.overallProgress,
					            currentMessage = ps.currentMessage,
					            progressStackString = ps.progressStackString,
					            progressStepDescription = ps.progressStepDescription,
					            timeSinceStartMs = (int)(ps.timeSinceStart?.TotalMilliseconds ?? 0),
					            progressStepThread = ps.currentThread?.Name ?? (ps.currentThread == null ? "Null Thread" : ps.currentThread.ManagedThreadId.ToString()),
				            };

				Push(d);
			});
			
			

			// Without an underlying task no end line is written and both bindings stay attached.
			// The continuation runs as the task completes, so the end line is queued before an
			// awaiting caller goes on.
			pt.UntypedTask?.ContinueWith((t) =>
			{
				// yield is always empty; error holds the exception text only for a faulted task.
				Push(new ProcessTaskLogEntry() { endTask = new TaskEnd() { taskId = taskId, timeUtc = DateTimeCache.UtcNow, yield = "", error = t.IsFaulted ? t.Exception?.ToString() : ""}});
				messageBind.Dispose();
				progressBind.Dispose();
			}, TaskContinuationOptions.ExecuteSynchronously);
		}
		
		public void Push(ProcessTaskLogEntry e)
		{
			// The field is read once into a local, so a concurrent Shutdown cannot null it between
			// the check and the enqueue.
			var wq = writeQueue;
			if (wq == null) return;
			
			wq.Enqueue(e);
			dataTrigger.Set();
		}
		
		private void LogOutputThread(ConcurrentQueue<ProcessTaskLogEntry> wq)
		{
			// FileMode.Create truncates any earlier log, and FileShare.Read lets a live reader
			// open the file meanwhile.
			using (var fs = File.Open(outPath, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				TextWriter tw = new StreamWriter(fs, Encoding.UTF8);
			
				while (true)
				{
					// Times out every ten seconds only to wait again; with no signal, nothing is
					// written.
					if (dataTrigger.WaitOne(10000))
					{
						dataTrigger.Reset();
						// Read before the drain, so the last drain comes after Shutdown set the field
						// to null and every line pushed before it is written before exit.
						bool last = writeQueue == null;
						while (wq.TryDequeue(out var newProcessTaskLogEntry))
						{
							tw.WriteLine(newProcessTaskLogEntry.ToSerializationString());
						}
						// Flushing each batch makes its lines visible to a reader polling the
						// file.
						tw.Flush();
					
						if (last) break;
					}
				}
			}
		}
		
		public void Shutdown()
		{
			writeQueue = null;
			dataTrigger.Set();
			
			writeThread?.Join(10000);
		}
	}
}
