/*
 * Splits a progress range into stages and hands out child reporters that each own a sub-range, so
 * nested work reports one overall fraction. Progress advances the current stage and reports. Push
 * and PushAmount create a child spanning the next one or amt stages and advance past them at once.
 * Children share the root's start time, so every report carries the seconds elapsed since the root
 * was created. Subclasses supply CreateNew, which builds children of their own type, and the
 * Report overload that outputs the values.
 */
using System;
using Velletra.Base.Core;

namespace Velletra.Base.Core
{
	public abstract class AProgressReporterCommon : IProgressReporter
	{
		public string msg;
		float start, end;
		long stages;
		long currentStage;

		/// <summary>
		/// Set only by the first constructor. Children keep it false, so only the root reports its
		/// starting position on the first push.
		/// </summary>
		bool root;

		DateTime startTime;

		protected AProgressReporterCommon ( string msg, long stages = 1 )
		{
			this.msg = msg;
			start = 0.0f;
			end = 1.0f;
			this.stages = stages;
			this.root = true;
			this.startTime = DateTimeCache.UtcNow;
		}

		protected AProgressReporterCommon ( string msg, float start, float end, DateTime startTime, long stages )
		{
			this.msg = msg;
			this.start = start;
			this.end = end;
			this.stages = stages;
			this.startTime = startTime;
		}

		public abstract IProgressReporter CreateNew ( string msg, float start, float end, DateTime startTime, long stages );

		public abstract void Report ( float totalElapsedSeconds, float progressPercentage, string message );

		public void Progress ( string msg, long amt )
		{
			currentStage += amt;

			// Worked example: a root with 4 stages gives its first Push child the range 0 to 0.25.
			// If that child has 2 stages, Progress(null, 1) reports 0 + 0.25 × 1/2 = 0.125.
			var curPercent = start + (end - start) * ((float) currentStage / (float) stages);
			var timeElapsed = (float) ( DateTimeCache.UtcNow - startTime ).TotalSeconds;

			this.Report( timeElapsed, curPercent, msg == null ? this.msg : msg );
		}

		public IProgressReporter Push ( string msg, long nextStages )
		{
			// A root reports its initial position before its first child is made, so output starts
			// at the start value of the range.
			if ( root && currentStage == 0 )
				Report( );

			var ret = CreateNew(msg == null ? this.msg : msg, start + (end - start) * ((float)currentStage / (float)stages), start + (end - start) * ((float)(currentStage+1) / (float)stages), startTime, nextStages );
			// The parent advances as soon as the child is made, so its next Progress or Push
			// already counts that stage as done.
			++currentStage;
			return ret;
		}

		public IProgressReporter PushAmount ( string msg, long amt, long nextStages )
		{
			if ( root && currentStage == 0 )
				Report( );

			var ret = CreateNew( msg == null ? this.msg : msg, start + ( end - start ) * ( (float) currentStage / (float) stages ),
				start + ( end - start ) *
				( (float) ( currentStage + amt ) / (float) stages ), startTime, nextStages );
			currentStage += amt;
			return ret;
		}

		void Report ( )
		{
			var curPercent = start + ( end - start ) * ( (float) currentStage / (float) stages );
			var timeElapsed = (float) ( DateTimeCache.UtcNow - startTime ).TotalSeconds;

			this.Report( timeElapsed, curPercent, msg );
		}

		public void Dispose ( )
		{
			// A single-stage reporter that was never advanced is marked done, so disposing it
			// reports its end value. Multi-stage reporters report nothing here.
			if ( stages == 1 && currentStage == 0 )
			{
				++currentStage;
			}
			if ( stages == 1 )
				Report( );
		}
	}

	public class DebugOutputProgressReporter : AProgressReporterCommon
	{
		public DebugOutputProgressReporter ( string msg, int stages = 1 ) : base(msg, stages) {}

		private DebugOutputProgressReporter ( string msg, float start, float end, DateTime startTime, long stages ) : base(msg, start, end, startTime, stages) {}

		public override IProgressReporter CreateNew ( string msg, float start, float end, DateTime startTime, long stages )
		{
			return new DebugOutputProgressReporter(msg, start, end, startTime, stages);
		}

		public override void Report ( float totalElapsedSeconds, float progressPercentage, string message )
		{
			// The fraction is scaled to a percentage. For example, 0.125 after 3.5 seconds gives
			// "3.5s:12.5%:" followed by the message.
			DebugOutput.Out( "progress", string.Format( "{0}s:{1}%:{2}", totalElapsedSeconds, progressPercentage * 100.0f, message ) );
		}
	}

	public class DebugOutputRawProgressReporter : AProgressReporterCommon
	{
		public DebugOutputRawProgressReporter( string msg, int stages = 1 ) : base(msg, stages) {}

		private DebugOutputRawProgressReporter ( string msg, float start, float end, DateTime startTime, long stages ) : base(msg, start, end, startTime, stages) {}

		public override IProgressReporter CreateNew ( string msg, float start, float end, DateTime startTime, long stages )
		{
			return new DebugOutputRawProgressReporter(msg, start, end, startTime, stages);
		}

		public override void Report ( float totalElapsedSeconds, float progressPercentage, string message )
		{
			// The raw form keeps the fraction unscaled, for example "3.5:0.125:" followed by the
			// message.
			DebugOutput.Out( "progress", string.Format( "{0}:{1}:{2}", totalElapsedSeconds, progressPercentage, message ) );
		}
	}

	public class DelegatedProgressReporter : AProgressReporterCommon
	{
		public delegate void ProgressReportDelegate ( float totalElapsedSeconds, float progressPercentage, string message );

		ProgressReportDelegate reportDelegate;

		public DelegatedProgressReporter ( string msg, ProgressReportDelegate reportDelegate, long stages = 1 ) : base(msg, stages) { this.reportDelegate = reportDelegate; }

		public DelegatedProgressReporter ( string msg, float start, float end, DateTime startTime, long stages, ProgressReportDelegate reportDelegate ) : base(msg, start, end, startTime, stages) { this.reportDelegate = reportDelegate; }

		public override IProgressReporter CreateNew ( string msg, float start, float end, DateTime startTime, long stages )
		{
			// Children get the same delegate, so the whole tree reports through one callback. A
			// null delegate makes every report do nothing.
			return new DelegatedProgressReporter( msg, start, end, startTime, stages, reportDelegate );
		}

		public override void Report ( float totalElapsedSeconds, float progressPercentage, string message )
		{
			reportDelegate?.Invoke( totalElapsedSeconds, progressPercentage, message );
		}
	}
}
