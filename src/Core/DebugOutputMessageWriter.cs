/*
 * Adapts the IMessageWriter interface to DebugOutput. Every method passes only a category and the
 * message text to DebugOutput.Out, through Write.
 */
using System;
using System.Threading;
using Velletra.Base.Core;
using Velletra.Base.ProcessSys;

namespace Velletra.Base.Core
{
	public class DebugOutputMessageWriter : IMessageWriter
	{
		private void Write( string cat, string msg )
		{
			DebugOutput.Out(cat, msg);
		}

		/// <summary>
		/// The timestamp, exception, source location, trace and thread arguments are accepted but
		/// not used. Only cat and msg reach the sinks.
		/// </summary>
		public void Out ( string cat, string msg, DateTime? timestampOverride = default( DateTime? ), Exception originatingException = null, string srcFile = "", int srcLine = -1, string trace = null, Thread threadSource = null )
		{
			Write(cat, msg);
		}

		/// <summary>
		/// Unlike DebugOutput.DOut, this method and the other D-prefixed methods here carry no
		/// Conditional attribute, so they produce output in every build.
		/// </summary>
		public void DOut ( string cat, string msg, DateTime? timestampOverride = default( DateTime? ), Exception originatingException = null, string srcFile = "", int srcLine = -1, string trace = null, Thread threadSource = null )
		{
			Write(cat, msg);
		}

		public void Info( string msg, string srcFile = "", int srcLine = -1 )
		{
			Write("info", msg);
		}

		public void DInfo ( string msg, string srcFile = "", int srcLine = -1 )
		{
			Write("info", msg);
		}

		public void Warning( string msg, string srcFile = "", int srcLine = -1 )
		{
			Write("warning", msg);
		}

		public void DWarning ( string msg, string srcFile = "", int srcLine = -1 )
		{
			Write("warning", msg);
		}

		public void Error( string msg, string srcFile = "", int srcLine = -1 )
		{
			Write("error", msg);
		}

		/// <summary>
		/// The exception is not passed on. Only msg is written, under the "error" category.
		/// </summary>
		public void Error ( string msg, Exception e )
		{
			Write("error", msg);
		}

		public void DError ( string msg, string srcFile = "", int srcLine = -1 )
		{
			Write("error", msg);
		}

		public void DError ( string msg, Exception e, string srcFile = "", int srcLine = -1 )
		{
			Write("error", msg);
		}
	}
}
