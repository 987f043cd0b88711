/*
 * Collects log messages in an observable list and offers ways to pass them on. For each recorded
 * call, MessagesReport builds a MessageReport holding the category, text, time, exception, caller
 * file and line, stack text and thread. It appends that report to one NotifyList, which observers
 * read through IMessagesReportView. The D-prefixed methods go through a conditional helper, so
 * their calls vanish from builds without DEBUG. MessagesToConsole and MessagesToDebugOutput write
 * what is already in the list and then follow new additions, while BindWriterTo forwards the list
 * to another writer.
 */
#region

using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Settings;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;

#endregion


namespace Velletra.Base.ProcessSys
{
    public class MessagesReport : IMessagesReportView, IMessageWriter
    {
        /// <summary>
        /// This is the single store shared by every output path; nothing in this class removes
        /// items, so the list only grows.
        /// </summary>
        private NotifyList<MessageReport> messages = new NotifyList<MessageReport>();
        public IReadonlyNotifyList<MessageReport> Messages => messages;


        /// <summary>
        /// This entry point takes every field explicitly. The caller attributes fill srcFile and
        /// srcLine with the calling site unless they are passed, which is how BindWriterTo can
        /// replay a message under its original location.
        /// </summary>
        public void Out(string cat, string msg, DateTime? timestampOverride = null, Exception originatingException = null, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1, string trace = null, Thread threadSource = null)
        {
            var m = new MessageReport { category = cat, message = msg, timeUtc = timestampOverride ?? DateTimeCache.UtcNow, originatingException = originatingException, sourceLocation = $"{srcFile}:{srcLine}" };
            // Depth 1 skips this method's own frame, so a captured trace begins at whoever called
            // Out. A supplied trace, as when forwarding, is kept as it is.
            m.originatingStack = trace ?? new StackTrace(1, true).ToString();
            // Records the thread that logged, or the thread given when a message is replayed from
            // elsewhere.
            m.threadSource = threadSource ?? Thread.CurrentThread;
            messages.Add(m);
        }

        /// <summary>
        /// Conditional("DEBUG") removes every call to this method, along with the evaluation of its
        /// arguments, when this class is compiled without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void DOut_Internal(string cat, string msg, DateTime? timestampOverride = null, Exception originatingException = null, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1, string trace = null, Thread threadSource = null)
        {
            Out(cat, msg, timestampOverride, originatingException, srcFile, srcLine, trace, threadSource);
        }

        /// <summary>
        /// Forwards to the conditional helper, so in builds without DEBUG this body is empty and
        /// nothing is recorded.
        /// </summary>
        public void DOut(string cat, string msg, DateTime? timestampOverride = null, Exception originatingException = null, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1, string trace = null, Thread threadSource = null)
        {
            DOut_Internal(cat, msg, timestampOverride, originatingException, srcFile, srcLine, trace, threadSource);
        }

        /// <summary>
        /// Shared body for Info, Warning and Error. Unlike Out it has no caller attributes, so the
        /// wrapper's srcFile and srcLine pass through unchanged.
        /// </summary>
        private void Out_Internal(string cat, string msg, DateTime? timestampOverride, Exception originatingException, string srcFile, int srcLine, string trace = null, Thread threadSource = null)
        {
            var m = new MessageReport { category = cat, message = msg, timeUtc = timestampOverride ?? DateTimeCache.UtcNow, originatingException = originatingException, sourceLocation = $"{srcFile}:{srcLine}" };
            // Depth 2 skips this method and the public wrapper that called it, e.g. for Info
            // calling Out_Internal, so the trace starts at the code that called Info.
            m.originatingStack = trace ?? new StackTrace(2, true).ToString();
            m.threadSource = threadSource ?? Thread.CurrentThread;
            messages.Add(m);
        }

        /// <summary>
        /// The compiler fills srcFile and srcLine at the call site, so the recorded location is the
        /// caller's, not this method's.
        /// </summary>
        public void Info(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1)
        {
            Out_Internal("info", msg, null, null, srcFile, srcLine);
        }

        /// <summary>
        /// Debug info, only sends with Debug symbols.
        /// </summary>
        public void DInfo(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1)
        {
            DOut_Internal("info", msg, null, null, srcFile, srcLine);
        }


        public void Warning(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1)
        {
            Out_Internal("warning", msg, null, null, srcFile, srcLine);
        }

        /// <summary>
        /// Debug info, only sends with Debug symbols.
        /// </summary>
        public void DWarning(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1)
        {
            DOut_Internal("warning", msg, null, null, srcFile, srcLine);
        }

        public void Error(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1)
        {
            Out_Internal("error", msg, null, null, srcFile, srcLine);
        }

        private static Regex ExceptionStackRegex =
        new Regex(@"^[\s]*at (.*) in (.*):line ([0-9]*)");

        /// <summary>
        /// Takes the location from the exception rather than from the caller, so the message points
        /// at where e was thrown.
        /// </summary>
        public void Error(string msg, Exception e)
        {
            string srcFile = "";
            int srcLine = 0;
            Match match;
            // Only the first line, the frame closest to the throw, is examined. An exception that
            // was never thrown has a null StackTrace, which leaves stackLines null.
            var stackLines = e.StackTrace?.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
            if (stackLines != null && stackLines.Length > 0 && (match = ExceptionStackRegex.Match(stackLines[0])).Success)
            {
                // Group 1 is the method text; group 2 holds the file path.
                srcFile = match.Groups[2].Value;
                // If ParseInt yields null, the line becomes 0.
                srcLine = match.Groups[3].Value.ParseInt() ?? 0;
            }
            else
            {
                var frame = new StackTrace(e).GetFrame(0);
                if (frame != null)
                {
                    srcFile = frame.GetFileName();
                    srcLine = frame.GetFileLineNumber();
                }
            }
            // The exception's own stack text is stored as the trace; when it is null, Out_Internal
            // captures the current stack instead.
            Out_Internal("error", msg + ": " + e.Message, null, e, srcFile, srcLine, e.StackTrace);
        }

        /// <summary>
        /// Debug info, only sends with Debug symbols.
        /// </summary>
        public void DError(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1)
        {
            DOut_Internal("error", msg, null, null, srcFile, srcLine);
        }

        /// <summary>
        /// Debug info, only sends with Debug symbols.
        /// </summary>
        public void DError(string msg, Exception e, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1)
        {
            // Unlike Error(msg, e), the location recorded here is the caller's, not the throw
            // site. The exception text is appended, e.g. "Load failed" and "file missing" give
            // "Load failed: file missing".
            DOut_Internal("error", msg + ": " + e.Message, null, e, srcFile, srcLine);
        }
    }

    

    /// <summary>
    /// Read-only view for observers: it exposes the message list without the writing methods.
    /// </summary>
    public interface IMessagesReportView
    {
        IReadonlyNotifyList<MessageReport> Messages { get; }
    }

    public static class MessageReportViewExtensions
    {
        /// <summary>
        /// Binds anything happening in a MsgReport view to the provided writer. Buffered data is pushed into the target.
        /// </summary>
        public static IDisposable BindWriterTo(this IMessagesReportView msgs, IMessageWriter writer)
        {
            // sourceLocation is "file:line", so it is split back into the file and the line.
            return msgs.Messages.BindListSequence(mr =>
            {
                var i = mr.sourceLocation?.LastIndexOf(':') ?? -1;
                // Passing timeUtc, thread and stack forward keeps the target's record equal to the
                // original instead of restamping it with the forwarding call's time and thread.
                writer.Out(mr.category, mr.message, mr.timeUtc, mr.originatingException, i < 0 ? mr.sourceLocation : mr.sourceLocation.Substring(0, i), i < 0 ? -1 : mr.sourceLocation.Substring(i + 1).ParseInt() ?? -1, threadSource: mr.threadSource, trace: mr.originatingStack);
            });
        }
    }

    public static class MessagesToConsole
    {

        /// <summary>
        /// Prints the backlog first, then subscribes. Nothing is returned to undo the subscription.
        /// </summary>
        public static void Setup(IMessagesReportView rv)
        {
            foreach (var m in rv.Messages)
            {
                // After conversion from UTC to local time, hh prints the 12-hour hour with no
                // AM/PM marker.
                Console.Out.WriteLine($"{m.timeUtc.ToLocalTime():hh:mm:ss}\t{m.category}:\t{m.message}");
            }
            rv.Messages.ItemAddedEvent += delegate(IReadonlyNotifyList<MessageReport> l, MessageReport msg, int ind)
                                          {
                                              Console.Out.WriteLine($"{msg.timeUtc.ToLocalTime():hh:mm:ss}\t{msg.category}:\t{msg.message}");
                                          };
        }
    }

    public static class MessagesToDebugOutput
    {
        /// <summary>
        /// Same pattern as the console output, but the category goes to DebugOutput.Out separately
        /// and messagesPrefix precedes each text, e.g. prefix "[net] " gives "10:04:05\t[net]
        /// connected".
        /// </summary>
        public static void Setup(IMessagesReportView rv, string messagesPrefix = "")
        {
            foreach (var m in rv.Messages)
            {
                DebugOutput.Out(m.category, $"{m.timeUtc.ToLocalTime():hh:mm:ss}\t{messagesPrefix}{m.message}");
            }
            rv.Messages.ItemAddedEvent += delegate(IReadonlyNotifyList<MessageReport> l, MessageReport msg, int ind)
                                          {
                                              DebugOutput.Out(msg.category, $"{msg.timeUtc.ToLocalTime():hh:mm:ss}\t{messagesPrefix}{msg.message}");
                                          };
        }
    }
}
