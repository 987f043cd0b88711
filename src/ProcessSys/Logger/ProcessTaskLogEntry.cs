/*
 * Turns log entries to and from single text lines: a one-letter kind (m, p, b or e), a tab, then
 * pipe-separated fields in a fixed order for each kind. Free-text fields pass through Fix so that
 * line breaks and pipes inside them cannot split the line or shift the fields, and Unfix reverses
 * that on reading. Each event class keeps its field order the same in both of its methods, and
 * reading relies on that.
 */
using System;
using Velletra.Base.Collections;
using Velletra.Base.Settings;

namespace Velletra.Base.ProcessSys.Logger
{
	public static class LoggerHelper
	{
		/// <summary>
		/// Null gives "". Every CR, LF or CRLF becomes the 0x1F control character, and a pipe
		/// becomes a broken bar.
		/// </summary>
		public static string Fix(string o) => o == null ? "" : (o.Replace("\r\n", "\x1F")
		                  .Replace("\r", "\x1F")
		                  .Replace("\n", "\x1F")
		                  .Replace("|", "¦"));
		
		/// <summary>
		/// Every 0x1F comes back as LF, so CRLF is not restored, and a broken bar that was already
		/// in the original text also comes back as a pipe.
		/// </summary>
		public static string Unfix(string i) => i.Replace("\x1F", "\n")
									.Replace("¦", "|");
	}
	
	public class MessageEvent
	{
		public int taskId;
		public DateTime timeUtc;

		public string category;
		public string message;
		public string sourceLocation;
		public string originatingExceptionMessage;
		public string originatingStack;
		public string threadSource;
		
		/// <summary>
		/// threadSource is written after message rather than in field order, and
		/// FromSerializationString reads index 4 as threadSource to match.
		/// </summary>
		public string ToSerializationString() => $"{taskId}|{timeUtc.Ticks}|{category}|{LoggerHelper.Fix(message)}|{threadSource}|{LoggerHelper.Fix(sourceLocation)}|{LoggerHelper.Fix(originatingStack)}|{LoggerHelper.Fix(originatingExceptionMessage)}";
		
		/// <summary>
		/// Needs at least eight fields, else it throws IndexOutOfRangeException. An unparsable id
		/// gives -1 and an unparsable time gives ticks 0.
		/// </summary>
		public static MessageEvent FromSerializationString(string[] sp) => new MessageEvent() {
			taskId = sp[0].ParseInt() ?? -1,
			timeUtc = new DateTime(sp[1].ParseLong() ?? 0),
			category = sp[2],
			message = LoggerHelper.Unfix(sp[3]),
			threadSource = sp[4],
			sourceLocation = LoggerHelper.Unfix(sp[5]),
			originatingStack = LoggerHelper.Unfix(sp[6]),
			originatingExceptionMessage = LoggerHelper.Unfix(sp[7]),
		};
		
	}

	
	public class ProgressEvent
	{
		public int taskId;
		public DateTime timeUtc;

		public float overallProgress;
		public int timeSinceStartMs;
		public string progressStackString;

		public string currentMessage;
		public string progressStepDescription;
		public string progressStepThread;
		
		public string ToSerializationString() => $"{taskId}|{timeUtc.Ticks}|{overallProgress}|{timeSinceStartMs}|{LoggerHelper.Fix(progressStackString)}|{LoggerHelper.Fix(currentMessage)}|{LoggerHelper.Fix(progressStepDescription)}|{LoggerHelper.Fix(progressStepThread)}";
		
		/// <summary>
		/// The text fields here are kept as written, without Unfix.
		/// </summary>
		public static ProgressEvent FromSerializationString(string[] sp) => new ProgressEvent() {
			taskId = sp[0].ParseInt() ?? -1,
			timeUtc = new DateTime(sp[1].ParseLong() ?? 0),
			overallProgress = sp[2].ParseSingle() ?? -1,
			timeSinceStartMs = sp[3].ParseInt() ?? 0,
			progressStackString = sp[4],
			currentMessage = sp[5],
			progressStepDescription = sp[6],
			progressStepThread = sp[7],
		};
		
	}
		
	
	public class TaskBegin
	{
		public int taskId;
		public DateTime timeUtc;

		public string taskName;
		public string pipelineName;
		
		public string ToSerializationString() => $"{taskId}|{timeUtc.Ticks}|{LoggerHelper.Fix(taskName)}|{LoggerHelper.Fix(pipelineName)}";
		
		/// <summary>
		/// An unparsable id gives 0 here, not the -1 used by message and progress events.
		/// </summary>
		public static TaskBegin FromSerializationString(string[] sp) => new TaskBegin() {
			taskId = sp[0].ParseInt() ?? 0,
			timeUtc = new DateTime(sp[1].ParseLong() ?? 0),
			taskName = LoggerHelper.Unfix(sp[2]),
			pipelineName = sp[3],
		};
	}
	
	public class TaskEnd
	{
		public int taskId;
		public DateTime timeUtc;
	
		public string yield;
		public string error;
		
		public string ToSerializationString() => $"{taskId}|{timeUtc.Ticks}|{LoggerHelper.Fix(yield)}|{LoggerHelper.Fix(error)}";
		
		public static TaskEnd FromSerializationString(string[] sp) => new TaskEnd() {
			taskId = sp[0].ParseInt() ?? 0,
			timeUtc = new DateTime(sp[1].ParseLong() ?? 0),
			yield = LoggerHelper.Unfix(sp[2]),
			error = LoggerHelper.Unfix(sp[3]),
		};
	}
	
	public class ProcessTaskLogEntry
	{
		public MessageEvent message;
		public ProgressEvent progress;
		public TaskBegin beginTask;
		public TaskEnd endTask;
		
		/// <summary>
		/// Only the first non-null event is written, checked in the order message, progress, begin,
		/// end; with none set the result is null.
		/// </summary>
		public string ToSerializationString()
		{
			if (this.message != null)
			{
				return $"m\t{message.ToSerializationString()}";
			}
			
			if (this.progress != null)
			{
				return $"p\t{progress.ToSerializationString()}";
			}
			
			if (this.beginTask != null)
			{
				return $"b\t{beginTask.ToSerializationString()}";
			}
			
			if (this.endTask != null)
			{
				return $"e\t{endTask.ToSerializationString()}";
			}
			
			return null;
		}
		
		/// <summary>
		/// Example: "b\t3|0|Load|" gives a begin event with id 3, ticks 0, name "Load" and an empty
		/// pipeline. A line with no tab makes Substring throw, and an unknown letter yields an
		/// entry whose events are all null.
		/// </summary>
		public static ProcessTaskLogEntry FromSerializationString(string s)
		{
			var rv = new ProcessTaskLogEntry();
			
			var tabIndex = s.IndexOf('\t');
			var typeStr = s.Substring(0, tabIndex);
			var sp = s.Substring(tabIndex + 1).Split('|');
			
			switch (typeStr)
			{
				case "m": rv.message = MessageEvent.FromSerializationString(sp);		break;
				case "p": rv.progress = ProgressEvent.FromSerializationString(sp);	break;
				case "b": rv.beginTask = TaskBegin.FromSerializationString(sp);		break;
				case "e": rv.endTask = TaskEnd.FromSerializationString(sp);			break;
			}

				
			
			return rv;
		}
	}
}
