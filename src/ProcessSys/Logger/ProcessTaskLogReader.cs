/*
 * Rebuilds task history from a log file written line by line: each line is parsed into an entry
 * and folded into Tasks, one aggregate per task id. Begin lines create aggregates; message,
 * progress and end lines whose id has none are dropped. Progress lines carry a '>'-separated path
 * of step names, and the reader turns these paths into a tree of steps. The last branch of
 * unfinished steps is kept as the live stack, and each new path is compared against it. A complete
 * load stops at end of file, while a live load polls every second for more until Shutdown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Velletra.Base.Core;
using Velletra.Base.Settings;

namespace Velletra.Base.ProcessSys.Logger
{
	/// <summary>
	/// One step in a task's progress tree. A null endTime value marks the step as open, and
	/// GetLiveProgressStack follows only open steps.
	/// </summary>
	public class ProcessTaskProgressTree
	{
		public NotifyList<MessageEvent> messageEvents = new NotifyList<MessageEvent>();
		
		public NotifyList<ProgressEvent> events = new NotifyList<ProgressEvent>();
		public NotifyList<ProcessTaskProgressTree> children = new NotifyList<ProcessTaskProgressTree>();

		public string StepName;
		public string StepDescription;
		public string StepThread;
		
		public Setting<float> startProgress = new Setting<float>();
		public Setting<float?> endProgress = new Setting<float?>();
		/// <summary>
		/// Defaults to the time of construction; AggregateLine overwrites it with the event's time.
		/// </summary>
		public Setting<System.DateTime> startTime = new Setting<System.DateTime>(DateTimeCache.UtcNow);

		public Setting<System.DateTime?> endTime = new Setting<System.DateTime?>();
	}
	
	public class ProcessTaskLogAggregate
	{
		public int taskId;
		public string taskName;
		
		public System.DateTime startTime = DateTimeCache.UtcNow;
		public System.DateTime? endTime;
		
		public NotifyList<MessageEvent> messageEvents = new NotifyList<MessageEvent>();
		
		public Setting<string> yield = new Setting<string>();
		public Setting<string> error = new Setting<string>();
		
		public NotifyList<ProcessTaskProgressTree> progressRoots = new NotifyList<ProcessTaskProgressTree>();
	}
	
	public class ProcessTaskLogReader
	{
		public NotifyDictionary<int, ProcessTaskLogAggregate> Tasks = new NotifyDictionary<int, ProcessTaskLogAggregate>();
		
		private string filename;
		
		/// <summary>
		/// Volatile so that the reading task sees Shutdown's write on its next pass through the
		/// loop.
		/// </summary>
		private volatile bool shutdown;
		
		
		public ProcessTaskLogReader()
		{}
		
		public async Task LoadCompleteFile(string filename)
		{
			await DoFileReading(filename, false);
		}
		
		/// <summary>
		/// Returns at once; the read runs on the thread pool until Shutdown is called.
		/// </summary>
		public void LoadLiveFile(string filename)
		{
			Task.Run(() => { return DoFileReading(filename, true); } );
		}

		private async Task DoFileReading(string filename, bool waitForMore)
		{
			// ReadWrite sharing lets the file open while the logger still holds it for writing.
			using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				TextReader tr = new StreamReader(fs, Encoding.UTF8);
				var pending = new StringBuilder();
				
				try
				{
					while (!shutdown)
					{
						// The writer may flush part of a line, so a live read takes a line only once its
						// line break is written.
						var l = waitForMore ? ReadWholeLine(tr, pending) : await tr.ReadLineAsync();
						
						if (l == null)
						{
							if (!waitForMore)
							{ break; }
							
							// At the end of a live file, waits a second and tries again;
							// ReadWholeLine keeps any partial line meanwhile.
							await Task.Delay(1000);
							continue;
						}
						
						var logEntry = ProcessTaskLogEntry.FromSerializationString(l);
						
						if (logEntry != null)
						{
							AggregateLine(logEntry);
						}
					}
				}
				catch (System.IndexOutOfRangeException) { throw; }
				catch (System.FormatException) { throw; }
				catch (System.IO.IOException) { throw; }
			}
		}
		
		/// <summary>
		/// Gives the next line whose line break has been read, or null, keeping a part read so far
		/// in pending.
		/// </summary>
		static string ReadWholeLine(TextReader tr, StringBuilder pending)
		{
			// Reads one char at a time. The loop's increment appends a char only after the check,
			// so the LF itself never enters pending. Example: "ab" read at end of file returns
			// null and keeps "ab"; a later "c\r\n" returns "abc".
			for (int c; (c = tr.Read()) >= 0; pending.Append((char)c))
			{
				if (c != '\n') continue;
				var l = pending.ToString().TrimEnd('\r');
				pending.Clear();
				return l;
			}
			return null;
		}
		
		private void AggregateLine(ProcessTaskLogEntry e)
		{
			if (e.beginTask != null)
			{
				var process = new ProcessTaskLogAggregate();
				
				process.taskName = e.beginTask.taskName;
				process.taskId = e.beginTask.taskId;
				process.startTime = e.beginTask.timeUtc;
				
				Tasks.Add(process.taskId, process);
			}
			else if (e.endTask != null)
			{
				// yield and error take the end line's values; an end line for an unknown id
				// changes nothing.
				if (Tasks.TryGetValue(e.endTask.taskId, out var process))
				{
					process.endTime = e.endTask.timeUtc;
					process.yield.Value = e.endTask.yield;
					process.error.Value = e.endTask.error;
					
					// Finish loading the task: we're done; let's wrap it up.
					var currentProcessStack = process.progressRoots.LastOrDefault();
					// Ends every still-open step down the last branch at the task's logged end time.
					if (currentProcessStack != null && currentProcessStack.endTime?.Value != null)
					{ currentProcessStack = null; }
				
					while (currentProcessStack != null)
					{
						currentProcessStack.endProgress.Value = 1;
						currentProcessStack.endTime.Value = e.endTask.timeUtc;
						
						currentProcessStack = currentProcessStack.children.LastOrDefault();
						if (currentProcessStack != null && currentProcessStack.endTime?.Value != null)
						{ currentProcessStack = null; }
					}
				}
			}
			else if (e.message != null)
			{
				if (Tasks.TryGetValue(e.message.taskId, out var process))
				{
					// A message goes to the deepest open step, or to the task itself when no step
					// is open.
					var stack = GetLiveProgressStack(process);
				
					if (stack.Any())
					{ stack.Last().messageEvents.Add(e.message); }
					else
					{ process.messageEvents.Add(e.message); }
				}
			}
			else if (e.progress != null)
			{
				if (Tasks.TryGetValue(e.progress.taskId, out var process))
				{
					var stack = GetLiveProgressStack(process);
					
					// Example: with open steps A, B, C, the path "A > D" diverges at 1, so B and C
					// are closed at this event's progress and time, and a new D goes under A. The
					// path "A > B" diverges at 2, closes only C, and adds the event to B.
					var progressStack = ProgressStackSplit(e.progress.progressStackString);
					
					var divergeIndex = 0;   // The index at which our current process stack, and the new one diverge.
					
					for (; divergeIndex < progressStack.Length; divergeIndex++)
					{
						if (stack.Count <= divergeIndex || stack[divergeIndex].StepName != progressStack[divergeIndex])
						{ break; }
					}
				
					// We end-mark the current stack, where it stops mattering to us.
					var lastIndexPush = divergeIndex;
					for ( ; lastIndexPush < stack.Count ; lastIndexPush++)
					{
						stack[lastIndexPush].endProgress.Value = e.progress.overallProgress;
						stack[lastIndexPush].endTime.Value = e.progress.timeUtc;
					}
				
					ProcessTaskProgressTree lastPushedProcess 
						= divergeIndex > 0 ? stack[divergeIndex - 1] : null;
				
					// When the path exactly matches open steps, no step is created and the event
					// goes to the deepest match. An empty path closes every open step and records
					// the event nowhere.
					if (divergeIndex == progressStack.Length && divergeIndex > 0)
					{
						stack[divergeIndex - 1].events.Add(e.progress);
					}
				
					// Each new step starts with this event's time and progress and holds the event
					// itself; when nothing matched, the first new step becomes a new root.
					for (int stackMade = divergeIndex; stackMade < progressStack.Length; stackMade++)
					{
						var newProcess = new ProcessTaskProgressTree()
						                 {
							                 StepName = progressStack[stackMade],
							                 StepDescription = e.progress.progressStepDescription,
							                 startTime = { Value = e.progress.timeUtc },
							                 startProgress = { Value = e.progress.overallProgress },
							                 StepThread = e.progress.progressStepThread,
						                 };

						newProcess.events.Add(e.progress);

						if (lastPushedProcess == null)
						{ process.progressRoots.Add(newProcess); }
						else
						{ lastPushedProcess.children.Add(newProcess); }
					
						lastPushedProcess = newProcess;
					
						// Assume that we're now dumping all future events into this.
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the chain of open steps from the last root down, following each node's last
		/// child and stopping at the first closed one. The result is empty when the last root is
		/// closed or absent.
		/// </summary>
		static List<ProcessTaskProgressTree> GetLiveProgressStack(ProcessTaskLogAggregate t)
		{
			var rv = new List<ProcessTaskProgressTree>();
			
			var current = t.progressRoots.LastOrDefault();
			if (current != null && current.endTime?.Value != null)
			{ current = null; }
			
			while (current != null)
			{
				rv.Add(current);

				current = current.children.LastOrDefault();
				if (current != null && current.endTime?.Value != null)
				{ current = null; }
			}

			return rv;
		}
		
		/// <summary>
		/// Splits on '&gt;', drops empty pieces and trims the rest. "Load &gt; Parse &gt;" gives
		/// Load and Parse, while "A &gt; &gt; B" keeps an empty name between them, because " " is
		/// not empty before trimming.
		/// </summary>
		public static string[] ProgressStackSplit(string progresstack)
			=> progresstack.Split(new char[]{ '>' }, System.StringSplitOptions.RemoveEmptyEntries)
			               .Select(s => s.Trim())
			               .ToArray();

		/// <summary>
		/// Ends a live read at its next line or poll.
		/// </summary>
		public void Shutdown()
		{
			shutdown = true;
		}
	}
}
