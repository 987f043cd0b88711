/*
 * Adapts callback-style operations into tasks for ProcessTask, records a nested stack of progress
 * steps and turns it into one overall fraction, and forwards that progress to feedback, console or
 * debug output. ProgressStatus holds the mutable state. Push and the disposable it returns bracket
 * a step, UpdateCurrentStep sets the fraction inside the top step, and every change raises
 * ProgressChangedEvent. ProgressReportExtensions reads any IProgressStatusView through
 * OverallProgress and ProgressSnapshot and wraps them as read-only settings driven by that event.
 * The console and debug sinks, and FollowMessagesAndProgressOfAndAwait, subscribe to such a
 * setting, push its current value once at start, and detach when the task finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velletra.Base.Math;
using Velletra.Base.Core;
using Velletra.Base.Settings;

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// Each Setup overload hands the task a factory lambda, so cbFunction runs only when the task
    /// invokes that factory, not when Setup is called. The extra arguments are captured when Setup
    /// is called.
    /// </summary>
    public static class ProcessTaskExtensions
    {
        public static void Setup<T>(
            this ProcessTask<T> task,
            Action<Action<T>, Action<System.Exception>> cbFunction, // Callback, ErrorCallback
            ProgressStep desc
            )
        {
            // Resolves to the Taskify overload that returns Task<T>, with T inferred from the
            // result callback; calling the error callback faults that task.
            task.Setup(() => Taskify<System.Exception>.ToTask(cbFunction), desc);
        }

        public static void Setup<T, P1>(
            this ProcessTask<T> task,
            Action<P1, Action<T>, Action<System.Exception>> cbFunction, // Callback, ErrorCallback
            P1 p1,
            ProgressStep desc
            )
        {
            // Binding p1 inside a closure reshapes the wider callback into the two-callback form
            // that Taskify accepts; the two- and three-argument overloads below do the same.
            task.Setup(() => Taskify<System.Exception>.ToTask<T>((cb, err) => cbFunction(p1, cb, err)), desc);
        }

        public static void Setup<T, P1, P2>(
            this ProcessTask<T> task,
            Action<P1, P2, Action<T>, Action<System.Exception>> cbFunction, // Callback, ErrorCallback
            P1 p1,
            P2 p2,
            ProgressStep desc
            )
        {
            task.Setup(() => Taskify<System.Exception>.ToTask<T>((cb, err) => cbFunction(p1, p2, cb, err)), desc);
        }

        public static void Setup<T, P1, P2, P3>(
            this ProcessTask<T> task,
            Action<P1, P2, P3, Action<T>, Action<System.Exception>> cbFunction, // Callback, ErrorCallback
            P1 p1,
            P2 p2,
            P3 p3,
            ProgressStep desc
            )
        {
            task.Setup(() => Taskify<System.Exception>.ToTask<T>((cb, err) => cbFunction(p1, p2, p3, cb, err)), desc);
        }

        /// <summary>
        /// These overloads add a third callback for progress: each ProgressUpdate is written into
        /// task.Progress as the current step's fraction and message.
        /// </summary>
        public static void Setup<T>(
            this ProcessTask<T> task,
            Action<Action<T>, Action<System.Exception>, Action<ProgressUpdate>> cbFunction, // Callback, ErrorCallback, ProgressCallback
            ProgressStep desc
            )
        {
            task.Setup(
                () =>
                {
                    // A fresh completion source is made on each factory call, so invoking the
                    // factory again starts a new, independent operation.
                    System.Threading.Tasks.TaskCompletionSource<T> tcs = new System.Threading.Tasks.TaskCompletionSource<T>();
                    // The result and error callbacks each complete the task once, and calling
                    // either a second time throws InvalidOperationException from the completion
                    // source. Progress callbacks may arrive any number of times before completion.
                    cbFunction((res) => tcs.SetResult(res), (err) => tcs.SetException(err), (prog) => task.Progress.UpdateCurrentStep(prog.progress, prog.message));
                    return tcs.Task;
                }, desc);
        }

        public static void Setup<T, P1>(
            this ProcessTask<T> task,
            Action<P1, Action<T>, Action<System.Exception>, Action<ProgressUpdate>> cbFunction, // Callback, ErrorCallback, ProgressCallback
            P1 p1,
            ProgressStep desc
        )
        {
            task.Setup(
                () =>
                {
                    System.Threading.Tasks.TaskCompletionSource<T> tcs = new System.Threading.Tasks.TaskCompletionSource<T>();
                    cbFunction(p1, (res) => tcs.SetResult(res), (err) => tcs.SetException(err), (prog) => task.Progress.UpdateCurrentStep(prog.progress, prog.message));
                    return tcs.Task;
                }, desc);
        }

        public static void Setup<T, P1, P2>(
            this ProcessTask<T> task,
            Action<P1, P2, Action<T>, Action<System.Exception>, Action<ProgressUpdate>> cbFunction, // Callback, ErrorCallback, ProgressCallback
            P1 p1,
            P2 p2,
            ProgressStep desc
        )
        {
            task.Setup(
                () =>
                {
                    System.Threading.Tasks.TaskCompletionSource<T> tcs = new System.Threading.Tasks.TaskCompletionSource<T>();
                    cbFunction(p1, p2, (res) => tcs.SetResult(res), (err) => tcs.SetException(err), (prog) => task.Progress.UpdateCurrentStep(prog.progress, prog.message));
                    return tcs.Task;
                }, desc);
        }

        public static void Setup<T, P1, P2, P3>(
            this ProcessTask<T> task,
            Action<P1, P2, P3, Action<T>, Action<System.Exception>, Action<ProgressUpdate>> cbFunction, // Callback, ErrorCallback, ProgressCallback
            P1 p1,
            P2 p2,
            P3 p3,
            ProgressStep desc
        )
        {
            task.Setup(
                () =>
                {
                    System.Threading.Tasks.TaskCompletionSource<T> tcs = new System.Threading.Tasks.TaskCompletionSource<T>();
                    cbFunction(p1, p2, p3, (res) => tcs.SetResult(res), (err) => tcs.SetException(err), (prog) => task.Progress.UpdateCurrentStep(prog.progress, prog.message));
                    return tcs.Task;
                }, desc);
        }

        /// <summary>
        /// Forward this process's messages and progress to the given feedback until its task is complete,
        /// then return the task's result.
        /// </summary>
        public static async System.Threading.Tasks.Task<T> FollowMessagesAndProgressOfAndAwait<T>(this IProcessFeedback pf, IProcessTaskHandle<T> task, float subTaskPercentUpdateRate)
        {
            // Messages are mirrored into pf for as long as the using block lasts; the binding is
            // disposed once the awaited task has completed, faulted or been cancelled.
            using (task.Messages.Messages.BindListSequence((m) => pf.Messages.Out(m.category, m.message, m.timeUtc)))
            {
                // The rate is passed through as the throttle step, so when it is positive pf only
                // sees progress in steps of that size.
                var progUpdateSetting = task.Progress.ProgressSnapshotSetting(subTaskPercentUpdateRate);
                SettingChangeEvent<ProgressSnapshot> hook = (n, o) =>
                {
                    pf.Progress.UpdateCurrentStep(n.overallProgress, n.currentTask);
                };
                progUpdateSetting.ChangedEvent += hook;
                // Called once by hand with the current snapshot so pf shows the present state
                // without waiting for the next change; the old value is given as null.
                hook(progUpdateSetting.Value, null);
                try
                {
                    // A fault or cancellation of the task is rethrown to the caller, and the
                    // finally block detaches the hook first.
                    return await task.Task;
                }
                finally
                {
                    progUpdateSetting.ChangedEvent -= hook;
                }
            }
        }
    }

    /// <summary>
    /// Describes one level of the progress stack: a display name, an optional description, and the
    /// sub-range of its parent step that this step occupies.
    /// </summary>
    public class ProgressStep
    {
        public readonly string StepName;
        public readonly string StepDescription;
        public readonly Span ProgressSpan;

        public ProgressStep(string stepName, string stepDescription = null)
        {
            this.StepName = stepName;
            this.StepDescription = stepDescription;
            // Without an explicit span the step takes its parent's whole range.
            this.ProgressSpan = Span.ZeroOne;
        }

        public ProgressStep(string stepName, string stepDescription, Span progressSpan)
        {
            this.StepName = stepName;
            this.StepDescription = stepDescription;
            this.ProgressSpan = progressSpan;
        }
    }

    public class ProgressStatus : IProgressStatusView
    {
        /// <summary>
        /// Set when the object is built; StartTime stays null until Start is called, and
        /// ProgressSnapshot then leaves elapsed time unset.
        /// </summary>
        public DateTime RequestTime { get; private set; } = DateTime.UtcNow;
        public DateTime? StartTime { get; private set; } = null;

        /// <summary>
        /// Outermost step first; OverallProgress composes the spans in this order.
        /// </summary>
        public List<ProgressStep> ProgressStack { get; } = new List<ProgressStep>();
        public event EventHandler ProgressChangedEvent;
        public float CurrentStepProgress { get; private set; }
        public string CurrentStepMessage { get; private set; } = "";
        public System.Threading.Thread CurrentStepThread { get; private set; } = null;
        public bool IsComplete { get; private set; } = false;
        public event EventHandler TaskFinishedEvent;

        public void Start()
        {
            this.StartTime = DateTime.UtcNow;
            this.CurrentStepProgress = 0;
            this.CurrentStepMessage = "";
            ProgressChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds the step as innermost and resets the current fraction and message for it. The
        /// returned handle pops whichever step is last when disposed, not necessarily this one, so
        /// handles must be disposed in reverse order of pushing, as nested using blocks do.
        /// </summary>
        public IDisposable Push(ProgressStep step, float curProg = 0, string curMsg = "")
        {
            this.ProgressStack.Add(step);
            CurrentStepProgress = curProg;
            CurrentStepMessage = curMsg;
            // The calling thread is recorded so snapshots can show which thread last reported.
            CurrentStepThread = System.Threading.Thread.CurrentThread;
            ProgressChangedEvent?.Invoke(this, EventArgs.Empty);
            return new DelegatedDisposalHelper(() =>
            {
                this.Pop();
            });
        }

        public void UpdateCurrentStep(float curProg, string curMsg = "")
        {
            CurrentStepProgress = curProg;
            CurrentStepMessage = curMsg;
            CurrentStepThread = System.Threading.Thread.CurrentThread;
            ProgressChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateCurrentStep(float workDone, float workTotal, string curMsg = "")
        {
            // For example, 3 done of 12 gives 0.25; a workTotal of zero gives infinity or NaN, as
            // float division does.
            CurrentStepProgress = workDone / workTotal;
            CurrentStepMessage = curMsg;
            CurrentStepThread = System.Threading.Thread.CurrentThread;
            ProgressChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void Pop()
        {
            // Popping an empty stack changes nothing and raises no event.
            if (this.ProgressStack.Count == 0) return;
            var poppedStep = ProgressStack[ProgressStack.Count - 1];
            // Go to the completion point of the popped span; its value is a fraction of the parent
            // step, whose span OverallProgress applies itself.
            CurrentStepProgress = poppedStep.ProgressSpan.Max;
            ProgressStack.RemoveAt(ProgressStack.Count - 1);
            // The message belonged to the popped step, so it is cleared.
            CurrentStepMessage = "";
            ProgressChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks the status complete and raises TaskFinishedEvent, which the console and debug
        /// sinks use to detach their handlers.
        /// </summary>
        internal void NotifyTaskFinished()
        {
            this.IsComplete = true;
            this.TaskFinishedEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A plain copy of a status view's state at one moment, filled by
    /// ProgressReportExtensions.ProgressSnapshot.
    /// </summary>
    public class ProgressSnapshot
    {
        public float overallProgress;
        public string progressStackString;
        public string progressStepDescription;
        public string currentTask;
        public string currentMessage;
        public TimeSpan? timeSinceStart;
        public System.Threading.Thread currentThread;

        public TimeSpan? EstimatedTimeTillComplete
        {
            get
            {
                // Returns null until the process has started and shows positive progress, which
                // also keeps the division below from using zero or a negative divisor.
                if (this.timeSinceStart == null || overallProgress <= 0) return null;
                return TimeSpan.FromMilliseconds(timeSinceStart.Value.TotalMilliseconds / overallProgress);
            }
        }
    }

    public static class ProgressReportExtensions
    {
        /// <summary>
        /// Wraps OverallProgress as a setting that is recomputed on each read. The adapter keeps
        /// the handler it attaches in acthook so that the remove delegate can detach that same
        /// instance.
        /// </summary>
        public static IReadonlySetting<float> OverallProgressSetting(this IProgressStatusView p)
        {
            EventHandler acthook = null;
            return new DelegatedWithEventSetting<float>(
                () => OverallProgress(p),
                (Action hook) => { p.ProgressChangedEvent += acthook = (sender, args) => hook(); },
                (Action hook) => p.ProgressChangedEvent -= acthook
                );
        }

        public static float OverallProgress(this IProgressStatusView p)
        {
            // A null view counts as no progress.
            if (p == null) return 0;
            try
            {
                Span workingProgress = Span.ZeroOne;
                // The stack is copied to a list so the loop walks one fixed view of it.
                var progStack = p.ProgressStack.ToList();
                for (int i = 0; i < progStack.Count; i++)
                    workingProgress = workingProgress.Multiply(progStack[i].ProgressSpan);
                // Each step's span is folded into the running range with Multiply, outermost
                // first, and the current step fraction is then mapped through the resulting range.
                return workingProgress.ThroughSpan(p.CurrentStepProgress);
            }
            catch (Exception)
            {
                // Any failure while reading the stack or composing spans reports 0 instead of
                // throwing into event handlers.
                return 0;
            }
        }

        /// <summary>
        /// Uses the same event adapter as OverallProgressSetting; the value joins step names from
        /// outer to inner with sep, and is an empty string for an empty stack.
        /// </summary>
        public static IReadonlySetting<string> StepStackString(this IProgressStatusView p, string sep)
        {
            EventHandler acthook = null;
            return new DelegatedWithEventSetting<string>(
                () => string.Join(sep, p.ProgressStack.Select(ps => ps.StepName)),
                (Action hook) => { p.ProgressChangedEvent += acthook = (sender, args) => hook(); },
                (Action hook) => p.ProgressChangedEvent -= acthook
                );
        }

        /// <summary>
        /// When progressBetweenUpdates is positive, the value only moves in steps of that size.
        /// Each returned setting captures its own lastProgress and currentPs, so separate callers
        /// throttle independently.
        /// </summary>
        public static IReadonlySetting<ProgressSnapshot> ProgressSnapshotSetting(this IProgressStatusView p, float progressBetweenUpdates, string stackjoin = " > ")
        {
            // Limit updates to the specified value if it is positive
            float lastProgress = -1;
            ProgressSnapshot currentPs = ProgressSnapshot(p, stackjoin);
            EventHandler acthook = null;
            return new DelegatedWithEventSetting<ProgressSnapshot>(
                () => 
                {
                    float ovProg = p.OverallProgress();
                    if (progressBetweenUpdates > 0)
                    {
                        // Advance to existing percent update level
                        if (ovProg > lastProgress + progressBetweenUpdates * 0.5f)
                        {
                            while (ovProg > lastProgress + progressBetweenUpdates * 0.5f)
                                lastProgress += progressBetweenUpdates;

                            // Update the snapshot
                            currentPs = ProgressSnapshot(p, stackjoin);
                            // The snapshot's own fraction is replaced by the rounded level, while
                            // its names and message come from the moment of refresh.
                            currentPs.overallProgress = lastProgress;
                        }
                    }
                    else currentPs = ProgressSnapshot(p, stackjoin);
                    return currentPs;
                },
                (Action hook) => { p.ProgressChangedEvent += acthook = (sender, args) => hook(); },
                (Action hook) => p.ProgressChangedEvent -= acthook
                );
        }

        public static ProgressSnapshot ProgressSnapshot(this IProgressStatusView p, string stackjoin = " > ")
        {
            ProgressSnapshot ps = new ProgressSnapshot();
            // Elapsed time is filled only once Start has set StartTime.
            if (p.StartTime != null) ps.timeSinceStart = DateTime.UtcNow - p.StartTime.Value;
            else ps.timeSinceStart = null;

            ProgressStep topStep = null;
            try
            {
                topStep = p.ProgressStack.Count > 0 ? p.ProgressStack[p.ProgressStack.Count - 1] : null;
            }
            catch (Exception)
            {
                // guh progress stack isn't constant in memory, can be changed across calls
                topStep = null;
            }
            ps.currentTask = topStep?.StepName ?? "";
            ps.currentMessage = p.CurrentStepMessage;
            ps.currentThread = p.CurrentStepThread;
            ps.overallProgress = p.OverallProgress();
            // Building the stack string is tried up to four times. If every attempt throws,
            // progressStackString stays null while the other fields are still set. Null stack
            // entries show as "<unknown>".
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    ps.progressStackString = string.Join(stackjoin, p.ProgressStack.Select(pst => pst?.StepName ?? "<unknown>"));
                    break; // sane succeeded
                }
                catch (Exception)
                {
                    // guh progress stack isn't constant in memory, can be changed across calls
                    continue; // try again
                }
            }
            // The description comes from the same top step read above, so it matches currentTask
            // even if the stack has changed since.
            ps.progressStepDescription = topStep?.StepDescription ?? "";
            return ps;
        }
    }

    /// <summary>
    /// Writes a line of progress to standard output for a status view until that view reports it
    /// has finished.
    /// </summary>
    public static class ProgressToConsole
    {
        public static void Setup(IProgressStatusView pv)
        {
            // A threshold of 0 turns throttling off, so every change prints a line.
            Setup(pv, 0f);
        }

        public static void Setup(IProgressStatusView pv, float percentThreshold)
        {
            var pss = pv.ProgressSnapshotSetting(percentThreshold, " > ");
            SettingChangeEvent<ProgressSnapshot> pssChange = (newvalue, oldvalue) => PssUpdate(newvalue);
            // Prints the current state once before subscribing, so output starts before the first
            // change.
            PssUpdate(pss.Value);
            // Declared before assignment so the lambda can refer to itself. On TaskFinishedEvent
            // both handlers are removed, which ends the output.
            EventHandler pvComplete = null;
            pvComplete = (sender, args) =>
            {
                pss.ChangedEvent -= pssChange;
                pv.TaskFinishedEvent -= pvComplete;
            };
            pss.ChangedEvent += pssChange;
            pv.TaskFinishedEvent += pvComplete;
        }

        private static void PssUpdate(ProgressSnapshot newvalue)
        {
            // Prints the overall fraction in the current culture's percent format, a tab, then the
            // step names joined by " > ".
            Console.Out.WriteLine($"{newvalue.overallProgress:P}\t{newvalue.progressStackString}");
        }
    }

    /// <summary>
    /// Works like ProgressToConsole, but sends each line through DebugOutput under the given
    /// category, with an optional prefix before the step names.
    /// </summary>
    public static class ProgressToDebugOutput
    {
        public static void Setup(IProgressStatusView pv, string category)
        {
            // The shorter overloads default the prefix to an empty string and the threshold to 0,
            // which disables throttling.
            Setup(pv, category, 0f);
        }

        public static void Setup(IProgressStatusView pv, string category, string prefix)
        {
            Setup(pv, category, prefix, 0f);
        }

        public static void Setup(IProgressStatusView pv, string category, float percentThreshold)
        {
            Setup(pv, category, "", percentThreshold);
        }

        public static void Setup(IProgressStatusView pv, string category, string prefix, float percentThreshold)
        {
            var pss = pv.ProgressSnapshotSetting(percentThreshold, " > ");
            SettingChangeEvent<ProgressSnapshot> pssChange = (newvalue, oldvalue) => PssUpdate(newvalue, category, prefix);
            PssUpdate(pss.Value, category, prefix);
            EventHandler pvComplete = null;
            pvComplete = (sender, args) =>
            {
                pss.ChangedEvent -= pssChange;
                pv.TaskFinishedEvent -= pvComplete;
            };
            pss.ChangedEvent += pssChange;
            pv.TaskFinishedEvent += pvComplete;
        }

        private static void PssUpdate(ProgressSnapshot newvalue, string category, string prefix)
        {
            DebugOutput.Out(category, $"{newvalue.overallProgress:P}\t{prefix}{newvalue.progressStackString}");
        }
    }
}
