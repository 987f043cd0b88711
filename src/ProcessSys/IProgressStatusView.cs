/*
 * Exposes a task's progress stack and the current step's fraction, message and thread. StartTime
 * is nullable, and events signal progress changes and finishing.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// Read side of a task's nested progress steps.
    /// </summary>
    public interface IProgressStatusView
    {
        List<ProgressStep> ProgressStack { get; }
        float CurrentStepProgress { get; }
        DateTime? StartTime { get; }
        string CurrentStepMessage { get; }
        Thread CurrentStepThread { get; }
        event EventHandler ProgressChangedEvent;
        event EventHandler TaskFinishedEvent;
    }
}
