/*
 * Creates and announces a boolean process task with one progress step spanning zero to one, or
 * returns null when no global listener exists.
 */
using System;
using System.Runtime.ExceptionServices;
using Velletra.Base.Core;
using Velletra.Base.Math;

namespace Velletra.Base.ProcessSys.Logger
{
	public static class LoggerTask
	{
	public static IProcessFeedback LogTask(string taskName)
	{
	if (!ProcessTaskGlobalHook.AreThereAnyListeners())	
		return null;
	
	var pt = new ProcessTask<bool>(taskName);
	
	pt.Progress.Push(new ProgressStep(taskName ?? "", "", Span.ZeroOne), 0);

	ProcessTaskGlobalHook.InvokeNewTaskCreated(pt);
	
	return pt;
	}
	}
}
