using System;

namespace Velletra.Base.Core
{
	/// <summary>
	/// Reports staged progress; Push and PushAmount hand out a child that covers the next stages,
	/// and disposing a reporter ends it.
	/// </summary>
	public interface IProgressReporter : IDisposable
	{
		void Progress ( string msg, long amt );
		IProgressReporter Push ( string msg, long nextStages );
		IProgressReporter PushAmount ( string msg, long amt, long nextStages );
	}
}
