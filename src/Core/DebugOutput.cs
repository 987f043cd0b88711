/*
 * Routes category-tagged text messages from static DebugOutput calls to the handlers on its
 * MessageEvent, which run synchronously under one lock. StackedDebugOutput indents output per
 * category by one tab for each open PushOut. DebugOutputThreadedMessages subscribes to
 * DebugOutput, queues each message and raises it again on a background thread, so slow sinks do
 * not hold up callers. The other classes are sinks. Each one subscribes to DebugOutput or to such
 * a relay, filters by category, and writes to the console, the debugger output, a file, a list or
 * bounded in-memory queues. Shutdown unsubscribes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.Core;
using Velletra.Base.Collections;

namespace Velletra.Base.Core
{
	/// <summary>
	/// Static entry point for all messages. The one instance created here serves only as a lock
	/// object.
	/// </summary>
	public class DebugOutput
	{
		/// <summary>
		/// Handler signature shared by DebugOutput and DebugOutputThreadedMessages, so every sink
		/// can attach to either source.
		/// </summary>
		public delegate void MessageEventDelegate ( string category, string message );

		public static event MessageEventDelegate MessageEvent;

		/// <summary>
		/// Private lock target for Out, so handler invocations from different threads are
		/// serialized.
		/// </summary>
		static DebugOutput lockable = new DebugOutput( );

		public static void Out ( string category, string message )
		{
			// Holding the lock during the invocation keeps handlers from running concurrently for
			// different callers. A handler that logs again on the same thread re-enters without
			// blocking, because Monitor locks are reentrant.
			lock ( lockable )
			{
				// Copying the event to a local before the null check keeps a concurrent
				// unsubscribe from clearing it between the check and the call. With no subscribers
				// the message is simply dropped.
				var evt = MessageEvent;
				if ( null == evt )
					return;

				evt( category, message );
			}
		}

		/// <summary>
		/// This helper and the other level helpers below only fix the category string.
		/// DebugOutputToConsole and DebugOutputAllToConsole pick colors from these exact names.
		/// </summary>
		public static void Log ( string message )
		{
			Out( "log", message );
		}

		public static void Debug ( string message )
		{
			Out( "debug", message );
		}

		public static void Verbose ( string message )
		{
			Out( "verbose", message );
		}

		public static void Info ( string message )
		{
			Out( "info", message );
		}

		public static void Warning ( string message )
		{
			Out( "warning", message );
		}

		public static void Error ( string message )
		{ 
			Out( "error", message );
		}

		/// <summary>
		/// Logs the value's ToString text and passes the value through, so it can wrap an
		/// expression inline, as in var n = Emit("calc", a + b). A null reference-type message
		/// throws from ToString before anything is logged.
		/// </summary>
		public static T Emit<T> ( string cat, T message )
		{
			Out( cat, message.ToString( ) );
			return message;
		}

		/// <summary>
		/// The compiler removes calls to this method when DEBUG is not defined in the calling
		/// code's build, so the message arguments are not even evaluated in release builds.
		/// </summary>
		[Conditional( "DEBUG" )]
		public static void DOut ( string category, string message )
		{
			Out( category, message );
		}

		[Conditional( "DEBUG" )]
		public static void DLog ( string message )
		{
		}

		[Conditional( "DEBUG" )]
		public static void DDebug ( string message )
		{
		}

		[Conditional( "DEBUG" )]
		public static void DVerbose ( string message )
		{
		}

		[Conditional( "DEBUG" )]
		public static void DInfo ( string message )
		{
		}

		[Conditional( "DEBUG" )]
		public static void DWarning ( string message )
		{
		}

		[Conditional( "DEBUG" )]
		public static void DError ( string message )
		{
		}
	}

	/// <summary>
	/// Useful for indenting an output stream to make it easier to track down errors and such
	/// </summary>
	public static class StackedDebugOutput
	{
		/// <summary>
		/// Depth per category; the dictionary is safe across threads, but pushes and pops on one
		/// category are expected to come from one thread.
		/// </summary>
		static ConcurrentDictionary<string, int> StackDepth = new ConcurrentDictionary<string, int>( );

		/// <summary>
		/// Writes at the category's current depth, one tab per open PushOut. A category that was
		/// never pushed counts as depth 0.
		/// </summary>
		public static void Out ( string category, string message )
		{
			var stackDepth = StackDepth.Lookup(category).GetValueOrDefault(0);
			DebugOutput.Out(category, new string('\t', stackDepth) + message);
		}

		/// <summary>
		/// Writes only while at least one PushOut is open for the category. Trace lines inside a
		/// pushed scope appear, and the same calls made outside any scope stay silent.
		/// </summary>
		public static void TOut ( string category, string message )
		{
			var stackDepth = StackDepth.Lookup(category).GetValueOrDefault();
			if ( 0 == stackDepth )
				return;

			DebugOutput.Out( category, new string('\t', stackDepth) + message );
		}

		/// <summary>
		/// Same as TOut, but calls are removed from builds without DEBUG.
		/// </summary>
		[Conditional( "DEBUG" )]
		public static void TDOut ( string category, string message )
		{
			var stackDepth = StackDepth.Lookup(category).GetValueOrDefault();
			if ( 0 == stackDepth )
				return;

			DebugOutput.Out( category, new string('\t', stackDepth) + message );
		}

		/// <summary>
		/// Same as Out, but calls are removed from builds without DEBUG.
		/// </summary>
		[Conditional( "DEBUG" )]
		public static void DOut ( string category, string message )
		{
			var stackDepth = StackDepth.Lookup( category ).GetValueOrDefault( 0 );
			DebugOutput.Out( category, new string( '\t', stackDepth ) + message );
		}

		/// <summary>
		/// Writes the header at the depth before the push, raises the depth, and returns a handle
		/// whose Dispose pops it, so it fits a using block. For example, at depth 0, PushOut("net",
		/// "connect {") prints with no tab. Lines logged inside the block get one tab, and
		/// disposing the handle prints "} net" at depth 0 again.
		/// </summary>
		public static IDisposable PushOut ( string category, string message )
		{
			var stackDepth = StackDepth.Lookup(category).GetValueOrDefault();
			DebugOutput.Out(category, new string('\t', stackDepth) + message);
			StackDepth[category] = stackDepth + 1;

			return new StackedDebugOutputPopper() { Category = category };
		}

		/// <summary>
		/// Carries only the category. Each Dispose call pops once, so disposing the same handle
		/// twice lowers the depth twice.
		/// </summary>
		class StackedDebugOutputPopper : IDisposable
		{
			public string Category { get; set; }

			public void Dispose ( )
			{
				StackedDebugOutput.Pop( Category );
			}
		}

		/// <summary>
		/// Lowers the depth before writing the closing line, so the closer lines up with the header
		/// that PushOut wrote. A category with no recorded depth defaults to 1 and ends at 0.
		/// </summary>
		internal static void Pop ( string category )
		{
			StackDepth[ category ] = StackDepth.Lookup( category ).GetValueOrDefault( 1 ) - 1;
			Out( category, "} " + category );
		}
	}

	/// <summary>
	/// Useful for storing debug output messages in a seperate thread so that the calling thread is not blocked when onMsg
	/// backs up
	/// </summary>
	public class DebugOutputThreadedMessages : IDisposable
	{
		/// <summary>
		/// Raised on the background thread, not on the thread that called DebugOutput.Out. Because
		/// only one thread drains the queue, handlers run one at a time and in arrival order.
		/// </summary>
		public event DebugOutput.MessageEventDelegate MessageEvent;

		/// <summary>
		/// Unbounded queue between the handler that adds to it inside Out's lock and
		/// ThreadFunction, its only consumer.
		/// </summary>
		BlockingCollection<Tuple<string, string>> msgs = new BlockingCollection<Tuple<string, string>>( );

		Thread msgThread;

		/// <summary>
		/// Subscribes before the thread starts, and any message raised in between waits in the
		/// queue. The thread is a background thread, so it does not keep the process alive.
		/// Handlers run under the invariant culture, so values they format do not depend on the
		/// machine's locale.
		/// </summary>
		public DebugOutputThreadedMessages ( )
		{
			DebugOutput.MessageEvent += DebugOutput_MessageEvent;

			msgThread = new Thread( new ThreadStart( ThreadFunction ) );
			msgThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			msgThread.Name = "DebugOutput Parallel Thread";
			msgThread.IsBackground = true;
			msgThread.Start( );
		}

		/// <summary>
		/// Only enqueues, so callers of DebugOutput.Out hold the lock just for the add, not for the
		/// downstream sinks.
		/// </summary>
		void DebugOutput_MessageEvent ( string category, string message )
		{
			msgs.Add( Tuple.Create( category, message ) );
		}

		void ThreadFunction ( )
		{
			try
			{
				// Each queued message is raised again in queue order. An exception from a handler,
				// other than the interrupt types, ends the loop and the thread.
				foreach ( var message in msgs.GetConsumingEnumerable( ) )
				{
					var evt = MessageEvent;
					if ( null != evt )
						evt( message.Item1, message.Item2 );
				}
			}
			catch ( ThreadAbortException )
			{
				return;
			}
			catch ( ThreadInterruptedException )
			{
				return;
			}
			catch ( ApplicationException exc )
			{
				// After this catch the thread ends. Messages queued later are still added but are
				// no longer relayed.
				DebugOutput.Error( "ApplicationException in debug output thread (will end): " + exc.GetType( )
					.ToString( ) + '\n' + exc.Message );
			}
			catch ( Exception exc )
			{
				DebugOutput.Error( "Generic Exception in debug output thread: " + exc.GetType( )
					.ToString( ) + '\n' + exc.StackTrace );
			}
			finally
			{
				// Clearing the field lets a later Dispose skip interrupting a thread that has
				// already ended.
				msgThread = null;
			}
		}

		/// <summary>
		/// Ends the subscription to DebugOutput.MessageEvent and stops the thread.
		/// </summary>
		public void Dispose ( )
		{
			// Unsubscribing first stops new messages from being queued. Messages still waiting
			// when the interrupt lands may not all be relayed.
			DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
			if ( null == msgThread )
				return;

			// Interrupt ends the thread out of its wait for the next message.
			msgThread.Interrupt( );
			msgThread = null;
		}
	}

	/// <summary>
	/// Sink that writes the selected categories to both standard output and
	/// System.Diagnostics.Debug. It listens to DebugOutput directly, or to a threaded relay when
	/// one is passed. Nothing is printed until PrintCategory or PrintAll is called.
	/// </summary>
	public class DebugOutputToConsoleAndDebug
	{
		Set<string> cats = new Set<string>( );
		bool printAll = false;

		DebugOutputThreadedMessages msgsrc;

		public DebugOutputToConsoleAndDebug ( DebugOutputThreadedMessages msgsrc = null )
		{
			this.msgsrc = msgsrc;
			if ( null != msgsrc )
				msgsrc.MessageEvent += DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		/// <summary>
		/// Unsubscribes from whichever source the constructor chose. Without this call, the static
		/// event keeps this object alive and printing.
		/// </summary>
		public void Shutdown ( )
		{
			if ( null != msgsrc )
				msgsrc.MessageEvent -= DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			// printAll overrides the category list.
			if ( printAll || cats.Contains( category ) )
			{
				Console.Out.WriteLine( category + ":\t" + message );
				// Debug.WriteLine calls are compiled in only when this assembly is built with
				// DEBUG, so in other builds this line writes nothing.
				System.Diagnostics.Debug.WriteLine( category + ":\t" + message );
			}
		}

		public void PrintCategory ( string cat )
		{
			cats.Insert( cat );
		}

		public void PrintAll ( )
		{
			printAll = true;
		}
	}

	/// <summary>
	/// Same selection rules as DebugOutputToConsoleAndDebug, but writes only to standard output and
	/// colors each line by its category name.
	/// </summary>
	public class DebugOutputToConsole
	{
		Set<string> cats = new Set<string>( );
		bool printAll = false;

		DebugOutputThreadedMessages msgsrc;

		public DebugOutputToConsole ( DebugOutputThreadedMessages msgsrc = null )
		{
			this.msgsrc = msgsrc;
			if ( null != msgsrc )
				msgsrc.MessageEvent += DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		public void Shutdown ( )
		{
			if ( null != msgsrc )
				msgsrc.MessageEvent -= DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			if ( printAll || cats.Contains( category ) )
			{
				// Names are matched after invariant lower-casing, so "Error", "err" and "RED" all
				// print red. Unknown categories print gray.
				switch ( category.ToLowerInvariant( ) )
				{
				case "error":
				case "err":
				case "red":
					Console.ForegroundColor = ConsoleColor.Red;
					break;

				case "warning":
				case "warn":
				case "yellow":
					Console.ForegroundColor = ConsoleColor.Yellow;
					break;

				case "debug":
					Console.ForegroundColor = ConsoleColor.Green;
					break;

				case "verbose":
					Console.ForegroundColor = ConsoleColor.Magenta;
					break;

				default:
					Console.ForegroundColor = ConsoleColor.Gray;
					break;
				}

				Console.Out.WriteLine( category + ":\t" + message );
			}
		}

		public void PrintCategory ( string cat )
		{
			cats.Insert( cat );
		}

		public void PrintAll ( )
		{
			printAll = true;
		}
	}

	/// <summary>
	/// Same selection rules, but writes only to the debugger output, which is compiled in only in
	/// DEBUG builds of this assembly.
	/// </summary>
	public class DebugOutputToSystemDebug
	{
		Set<string> cats = new Set<string>( );
		bool printAll = false;

		DebugOutputThreadedMessages msgsrc;

		public DebugOutputToSystemDebug ( DebugOutputThreadedMessages msgsrc=null )
		{
			this.msgsrc = msgsrc;
			if ( null != msgsrc )
				msgsrc.MessageEvent += DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		public void Shutdown ( )
		{
			if ( null != msgsrc )
				msgsrc.MessageEvent -= DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			if ( printAll || cats.Contains( category ) )
			{
				System.Diagnostics.Debug.WriteLine( category + ":\t" + message );
			}
		}

		public void PrintCategory ( string cat )
		{
			cats.Insert( cat );
		}

		public void PrintAll ( )
		{
			printAll = true;
		}
	}

	/// <summary>
	/// Unfiltered console sink that writes every message, colored by the same category-name rules
	/// as DebugOutputToConsole.
	/// </summary>
	public class DebugOutputAllToConsole
	{
		DebugOutputThreadedMessages msgsrc;

		public DebugOutputAllToConsole ( DebugOutputThreadedMessages msgsrc=null )
		{
			this.msgsrc = msgsrc;
			if ( null != msgsrc )
				msgsrc.MessageEvent += DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		public void Shutdown ( )
		{
			if ( null != msgsrc )
				msgsrc.MessageEvent -= DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			switch ( category.ToLowerInvariant( ) )
			{
			case "error":
			case "err":
			case "red":
				Console.ForegroundColor = ConsoleColor.Red;
				break;

			case "warning":
			case "warn":
			case "yellow":
				Console.ForegroundColor = ConsoleColor.Yellow;
				break;

			case "debug":
				Console.ForegroundColor = ConsoleColor.Green;
				break;

			case "verbose":
				Console.ForegroundColor = ConsoleColor.Magenta;
				break;

			default:
				Console.ForegroundColor = ConsoleColor.Gray;
				break;
			}

			Console.Out.WriteLine( category + ":\t" + message );

			// Resetting after each line keeps the color from carrying into other console output.
			Console.ResetColor( );
		}
	}

	/// <summary>
	/// Unfiltered sink for the debugger output, with no category selection.
	/// </summary>
	public class DebugOutputAllToSystemDebug
	{
		DebugOutputThreadedMessages msgsrc;

		public DebugOutputAllToSystemDebug ( DebugOutputThreadedMessages msgsrc=null )
		{
			this.msgsrc = msgsrc;
			if ( null != msgsrc )
				msgsrc.MessageEvent += DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		public void Shutdown ( )
		{
			if ( null != msgsrc )
				msgsrc.MessageEvent -= DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			System.Diagnostics.Debug.WriteLine( category + ":\t" + message );
		}
	}

	/// <summary>
	/// Records every message, in arrival order, as a category and message pair. It always listens
	/// to DebugOutput directly, so additions to Sequence are serialized by Out's lock.
	/// </summary>
	public class DebugOutputAllToSequence
	{
		public List<Pair<string, string>> Sequence { get; private set; } = new List<Pair<string, string>>( );

		public DebugOutputAllToSequence ( )
		{
			DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		public void Shutdown ( )
		{
			DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			Sequence.Add( Pair.Make( category, message ) );
		}
	}

	/// <summary>
	/// Appends lines for enabled categories to a file. The file is opened and closed for every
	/// message, so no handle is held between messages.
	/// </summary>
	public class DebugOutputLogger
	{
		string filename;
		DebugOutputThreadedMessages msgsrc;
		Dictionary<string, bool> enabledCategories = new Dictionary<string,bool>( );

		public DebugOutputLogger ( string filename, bool appendToExistingFile = false, DebugOutputThreadedMessages msgsrc = null )
		{
			this.filename = filename;

			// Without append, the file is created or truncated to empty. With append, it is
			// created if missing and otherwise left as it is. Either way it exists before the
			// first message.
			if ( !appendToExistingFile )
				System.IO.File.Create( filename ).Close( );
			else
				System.IO.File.Open( filename, System.IO.FileMode.Append ).Close( );

			this.msgsrc = msgsrc;
			if ( null != msgsrc )
				msgsrc.MessageEvent += DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		public void Shutdown ( )
		{
			if ( null != msgsrc )
				msgsrc.MessageEvent -= DebugOutput_MessageEvent;
			else
				DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		public void LogCategory ( string cat )
		{
			// Dictionary.Add throws ArgumentException if the category is already enabled. Only the
			// presence of the key matters, and the value is never read.
			enabledCategories.Add( cat, true );
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			if ( enabledCategories.ContainsKey( category ) )
			{
				try
				{
					var fs = System.IO.File.Open( filename, System.IO.FileMode.Append, System.IO.FileAccess.Write );
					var sw = new System.IO.StreamWriter( fs );
					// Each line holds the cached current time, the category and the message, with
					// a colon and a tab after each of the first two. Any failure to write is
					// swallowed.
					sw.WriteLine( string.Format( "{0}:\t{1}:\t{2}", DateTimeCache.Now, category, message ) );
					sw.Flush( );
					fs.Close( );
				}
				catch ( Exception )
				{
					// Don't have the other logging system whine about it
				}
			}
		}
	}

	/// <summary>
	/// Keeps the newest messages for each group of categories in memory, with each group's queue
	/// bounded by maxLength, for later reading through GetLog or ForEachLastEntry.
	/// </summary>
	public class DebugOutputMemoryLogger
	{
		/// <summary>
		/// One group: the categories that share one output queue, plus the time of its last
		/// timestamped entry.
		/// </summary>
		class MemoryLogOutputCategory
		{
			public Set<string> Categories = new Set<string>( );
			public Queue<string> Output = new Queue<string>( );
			public DateTime LastTime = DateTime.MinValue;
		}

		/// <summary>
		/// Limit for each group's queue, enforced after every enqueued message.
		/// </summary>
		int maxLength;
		List<MemoryLogOutputCategory> enabledCategories = new List<MemoryLogOutputCategory>( );

		public bool PrependDateTime { get; set; }

		public DebugOutputMemoryLogger ( int maxLen )
		{
			maxLength = maxLen;

			DebugOutput.MessageEvent += DebugOutput_MessageEvent;
		}

		public void Shutdown ( )
		{
			DebugOutput.MessageEvent -= DebugOutput_MessageEvent;
		}

		/// <summary>
		/// Each call adds a new group. If the category already sits in an earlier group, messages
		/// keep going there, because lookups take the first match.
		/// </summary>
		public void LogCategory ( string cat )
		{
			var myCat = new MemoryLogOutputCategory ( );
			myCat.Categories.Insert( cat );
			enabledCategories.Add( myCat );
		}

		/// <summary>
		/// All the given categories share one queue, so their messages interleave in arrival order.
		/// </summary>
		public void LogCategories ( params string[ ] cats )
		{
			var myCat = new MemoryLogOutputCategory( );
			foreach ( var cat in cats )
			{
				myCat.Categories.Insert( cat );
			}
			enabledCategories.Add( myCat );
		}

		/// <summary>
		/// Returns the live queue rather than a copy, or null when no group holds the category.
		/// </summary>
		public Queue<string> GetLog ( string category )
		{
			return enabledCategories.Where( p => p.Categories.Contains( category ) ).Select( p => p.Output ).FirstOrDefault( );
		}

		/// <summary>
		/// Runs act on the newest count entries in the queue, oldest of them first.
		/// </summary>
		public void ForEachLastEntry ( string category, int count, Action<string> act )
		{
			var entry = GetLog( category );
			if ( null == entry )
				return;

			// TakeLast picks the last count entries, and ToList snapshots them before act runs.
			// For example, with a queue of a, b, c, d and a count of 2, act runs on c and then d.
			// A count larger than the queue covers every entry.
			entry.TakeLast( count ).ToList( ).ForEach( act );
		}

		void DebugOutput_MessageEvent ( string category, string message )
		{
			// Only the first group that contains the category receives the message.
			var entry = enabledCategories.Where( p => p.Categories.Contains( category ) ).FirstOrDefault( );

			if ( null != entry )
			{
				if ( this.PrependDateTime )
				{
					var now = DateTimeCache.Now;
					// When the day of the month differs from the group's last timestamped entry, a
					// date header in the long date format "D" is queued before the message.
					if ( now.Day != entry.LastTime.Day )
						entry.Output.Enqueue( now.ToString( "D" ) );

					// For example, a message "x" logged at 14:05:09 is stored as "14:05:09:\tx".
					message = now.ToString( "HH:mm:ss" ) + ":\t" + message;
					entry.LastTime = now;
				}

				entry.Output.Enqueue( message );
				// Once the queue exceeds maxLength, one oldest entry is dropped per message.
				if ( entry.Output.Count > maxLength )
					entry.Output.Dequeue( );
			}
		}
	}
}
