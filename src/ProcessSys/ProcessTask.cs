/*
 * Wraps one unit of asynchronous work with progress, messages, cancellation and consumer counting.
 * A task is set up at most once with one generator form, moving from Init to Ready. It then runs
 * once through Execute or ExecuteParallel and ends in Completed, Cancelled or Failed, settling a
 * TaskCompletionSource that its handles share. Consumer handles are counted; when the last is
 * released, the task raises TaskReleasedEvent and cancels itself if it can. SetupReportingOnly and
 * ConcludeReporting instead drive state and progress by hand, with no work attached.
 */
#region

using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Math;
using Velletra.Base.Settings;

#endregion

namespace Velletra.Base.ProcessSys
{
    public static class ProcessTaskGlobalHook
    {
        /// <summary>
        /// Raised with a null sender from every Setup variant, once the task is Ready.
        /// </summary>
        public static event EventHandler<IProcessTask> NewTaskCreatedEvent;

        public static void InvokeNewTaskCreated(IProcessTask pt)
        {
            NewTaskCreatedEvent?.Invoke(null, pt);
        }

        public static bool AreThereAnyListeners()
        {
            return NewTaskCreatedEvent != null;
        }
    }

    public class ProcessTask<T>: IProcessTask, IProcessFeedback
    {
        /// <summary>
        /// The progress step pushed while a task waits between Setup and execution. It is static in
        /// a generic class, so one instance exists per T.
        /// </summary>
        private static ProgressStep AWAITINGEXECUTION_PROGRESSSTEP = new ProgressStep("Ready", "Awaiting Execution", new Span(0, 0));
        public string ProcessName { get; private set; }

        /// <summary>
        /// Represents nested scope of the task
        /// </summary>
        public ProgressStatus Progress { get; } = new ProgressStatus();
        /// <summary>
        /// Can view any errors posted in the events
        /// </summary>
        public MessagesReport Messages { get; } = new MessagesReport();

        /// <summary>
        /// Only handles from GenerateHandle are inserted; observer handles are not counted.
        /// </summary>
        private Set<IProcessTaskHandle> consumers = new Set<IProcessTaskHandle>();
        /// <summary>
        /// Each Setup variant sets one of the three generator fields, and ExecuteAsync tries them
        /// in this order.
        /// </summary>
        private System.Func<System.Threading.Tasks.Task<T>> processRootTaskGen;

        private System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<T>> processRootTaskGenCancellable;

        private System.Func<IProcessFeedback, System.Threading.Tasks.Task<T>> processRootTaskGenTaskable;

        private ProgressStep rootProgressStep;

        /// <summary>
        /// Created in Setup and passed to every handle, so consumers can await a task that has not
        /// started yet. It stays null under SetupReportingOnly.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<T> processTask;
        public System.Threading.Tasks.Task<T> Task => processTask?.Task;
        public System.Threading.Tasks.Task UntypedTask => processTask?.Task;

        private System.IDisposable processProgressWrapper;
        private System.Threading.Tasks.Task<T> liveTask;
        /// <summary>
        /// Every Setup variant except SetupReportingOnly replaces this initial source with a fresh
        /// one.
        /// </summary>
        private System.Threading.CancellationTokenSource taskCancelTokenSource = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// Stays at its default, never cancelled, until ExecuteAsync copies the token from the
        /// source; Cancel always acts on the source itself.
        /// </summary>
        public System.Threading.CancellationToken CancelToken => taskCancelToken;

        public event System.EventHandler CancellationInvocationEvent;
        public event System.EventHandler TaskReleasedEvent;

        private ISetting<ProcessTaskState> processState = new Setting<ProcessTaskState>(ProcessTaskState.Init);
        public IReadonlySetting<ProcessTaskState> ProcessState => processState;

        private T @yield;
        private System.Exception error;
        private System.Threading.CancellationToken taskCancelToken;

        /// <summary>
        /// When no name is given, CallerMemberName names the task after the method that creates it.
        /// </summary>
        public ProcessTask([CallerMemberName] string processName = "")
        {
            this.ProcessName = processName;
        }

        /// <summary>
        /// Each Setup form checks for Init and stores its generator. It then makes a new token
        /// source and completion source, pushes the awaiting step and moves to Ready before
        /// announcing the task. A second Setup call throws.
        /// </summary>
        public void Setup(System.Func<System.Threading.Tasks.Task<T>> processRootTaskGen, ProgressStep desc)
        {
            if (this.processState.Value != ProcessTaskState.Init)
            {
                throw new System.ArgumentException("ProcessTask.Setup can only be called once.");
            }
            this.processRootTaskGen = processRootTaskGen;
            this.rootProgressStep = desc;
            taskCancelTokenSource = new System.Threading.CancellationTokenSource();
            processTask = new System.Threading.Tasks.TaskCompletionSource<T>();

            processProgressWrapper = Progress.Push(AWAITINGEXECUTION_PROGRESSSTEP);
            processState.Value = ProcessTaskState.Ready;
            ProcessTaskGlobalHook.InvokeNewTaskCreated(this);
        }

        /// <summary>
        /// The generator receives the source's own token, so Cancel reaches the running work
        /// directly.
        /// </summary>
        public void SetupWithToken(System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<T>> processRootTaskGen, ProgressStep desc)
        {
            if (this.processState.Value != ProcessTaskState.Init)
            {
                throw new System.ArgumentException("ProcessTask.Setup can only be called once.");
            }
            this.processRootTaskGenCancellable = processRootTaskGen;
            this.rootProgressStep = desc;
            taskCancelTokenSource = new System.Threading.CancellationTokenSource();
            processTask = new System.Threading.Tasks.TaskCompletionSource<T>();

            processProgressWrapper = Progress.Push(AWAITINGEXECUTION_PROGRESSSTEP);
            processState.Value = ProcessTaskState.Ready;
            ProcessTaskGlobalHook.InvokeNewTaskCreated(this);
        }


        /// <summary>
        /// The generator receives this task as IProcessFeedback, which gives it CancelToken and
        /// Messages.
        /// </summary>
        public void Setup(System.Func<IProcessFeedback, System.Threading.Tasks.Task<T>> processRootTaskGen, ProgressStep desc)
        {
            if (this.processState.Value != ProcessTaskState.Init)
            {
                throw new System.ArgumentException("ProcessTask.Setup can only be called once.");
            }
            this.processRootTaskGenTaskable = processRootTaskGen;
            this.rootProgressStep = desc;
            taskCancelTokenSource = new System.Threading.CancellationTokenSource();
            processTask = new System.Threading.Tasks.TaskCompletionSource<T>();

            processProgressWrapper = Progress.Push(AWAITINGEXECUTION_PROGRESSSTEP);
            processState.Value = ProcessTaskState.Ready;
            ProcessTaskGlobalHook.InvokeNewTaskCreated(this);
        }

        /// <summary>
        /// Waits for another task before running its own work. The earlier task's failure or
        /// cancellation is swallowed, and then this task's cancellation is checked. A task released
        /// while waiting throws OperationCanceledException and ends Cancelled without running
        /// processRootTaskGen. A null task skips the wait.
        /// </summary>
        public void SetupAfter(IProcessTaskHandle task, System.Func<IProcessFeedback, System.Threading.Tasks.Task<T>> processRootTaskGen, ProgressStep desc)
        {
            if (this.processState.Value != ProcessTaskState.Init)
            {
                throw new System.ArgumentException("ProcessTask.Setup can only be called once.");
            }
            this.processRootTaskGenTaskable = async pf =>
                                              {
                                                  if (task != null)
                                                  {
                                                      try
                                                      {
                                                          await task.TaskUntyped;
                                                      }
                                                      catch (Exception)
                                                      {

                                                      }
                                                      pf?.CancelToken.ThrowIfCancellationRequested();
                                                  }

                                                  return await processRootTaskGen(pf);
                                              };
            this.rootProgressStep = desc;
            taskCancelTokenSource = new System.Threading.CancellationTokenSource();
            processTask = new System.Threading.Tasks.TaskCompletionSource<T>();

            processProgressWrapper = Progress.Push(AWAITINGEXECUTION_PROGRESSSTEP);
            processState.Value = ProcessTaskState.Ready;
            ProcessTaskGlobalHook.InvokeNewTaskCreated(this);
        }


        /// <summary>
        /// Steps through Ready to Running at once with the root step pushed, setting no generator
        /// or completion source; the caller marks the end with ConcludeReporting.
        /// </summary>
        public void SetupReportingOnly(ProgressStep desc)
        {
            if (this.processState.Value != ProcessTaskState.Init)
            {
                throw new System.ArgumentException("ProcessTask.Setup can only be called once.");
            }

            this.rootProgressStep = desc;
            processState.Value = ProcessTaskState.Ready;
            ProcessTaskGlobalHook.InvokeNewTaskCreated(this);

            processState.Value = ProcessTaskState.Running;
            processProgressWrapper = Progress.Push(rootProgressStep);
        }

        /// <summary>
        /// Pops the wrapped step. With asSuccess false the task records Cancelled, not Failed.
        /// </summary>
        public void ConcludeReporting(bool asSuccess)
        {
            processProgressWrapper.Dispose();
            processState.Value = asSuccess ? ProcessTaskState.Completed : ProcessTaskState.Cancelled;
            Progress.NotifyTaskFinished();
        }

        /// <summary>
        /// Runs the work on the calling thread until its first await.
        /// </summary>
        public System.Threading.Tasks.Task Execute()
        {
            return ExecuteAsync();
        }

        /// <summary>
        /// Runs this process in parallel. Doesnt wait for it to complete.
        /// </summary>
        public System.Threading.Tasks.Task ExecuteParallel()
        {
            return System.Threading.Tasks.Task.Run( ExecuteAsync );
        }

        /// <summary>
        /// Order matters here: the awaiting step is popped before the root step is pushed, and
        /// taskCancelToken is set before a generator runs, so the feedback form sees the real
        /// token.
        /// </summary>
        private async System.Threading.Tasks.Task ExecuteAsync()
        {
            if (processState.Value != ProcessTaskState.Ready)
            {
                throw new System.ArgumentException("ProcessTask.Execute can only be called after Setup, and only once.");
            }
            // Set before the try, so any later call finds the task no longer Ready and throws.
            processState.Value = ProcessTaskState.Running;
            try
            {
                processProgressWrapper.Dispose();
                processProgressWrapper = null;
                taskCancelToken = taskCancelTokenSource.Token;
                // A task cancelled before it starts, e.g. released while queued, skips its work.
                taskCancelToken.ThrowIfCancellationRequested();
                using (Progress.Push(rootProgressStep))
                {
                    // If no generator was set, liveTask stays null; awaiting it then throws, and
                    // the catch below records the task as Failed.
                    if (processRootTaskGen != null)
                    {
                        liveTask = processRootTaskGen();
                    }
                    else if (processRootTaskGenCancellable != null)
                    {
                        liveTask = processRootTaskGenCancellable(taskCancelTokenSource.Token);
                    }
                    else if (processRootTaskGenTaskable != null)
                    {
                        liveTask = processRootTaskGenTaskable(this);
                    }

                    // The using block pops the root step once the work ends, whether by a result
                    // or by an exception.
                    yield = await liveTask;
                }
                processState.Value = ProcessTaskState.Completed;
                // The state is set before the completion source, so continuations that resume on a
                // handle's Task already see Completed.
                processTask.SetResult(yield);
            }
            catch (OperationCanceledException e)
            {
                // This also covers TaskCanceledException, which derives from
                // OperationCanceledException; cancellation is not logged as an error.
                processState.Value = ProcessTaskState.Cancelled;
                processTask.SetCanceled();
            }
            catch (Exception e)
            {
                // The failure is logged to this task's own Messages with the exception, so handles
                // see it through their Messages view.
                Messages.Error($"Task {ProcessName} Exception Caught", e);
                error = e;
                processState.Value = ProcessTaskState.Failed;
                processTask.SetException(e);
            }
            finally
            {
                // Runs on every exit path, including the early cancellation check.
                Progress.NotifyTaskFinished();
            }
        }


        /// <summary>
        /// A plain generator with no CancellationInvocationEvent subscriber leaves the task not
        /// cancellable, and Cancel on it throws.
        /// </summary>
        public bool IsCancellable => processRootTaskGenCancellable != null || CancellationInvocationEvent != null || processRootTaskGenTaskable != null;

        public void Cancel()
        {
            if (!IsCancellable)
            {
                throw new System.ArgumentException("Task is not cancellable.");
            }
            // The token is cancelled once, but CancellationInvocationEvent subscribers are told on
            // every call.
            if (!taskCancelTokenSource.IsCancellationRequested)
                taskCancelTokenSource.Cancel();
            CancellationInvocationEvent?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Each call inserts a new handle into consumers, so two calls need two releases before the
        /// task is released.
        /// </summary>
        public IProcessTaskHandle<T> GenerateHandle()
        {
            if (processState.Value == ProcessTaskState.Init)
            {
                throw new System.ArgumentException("TaskHandle should not GenerateHandle before calling Setup.");
            }
            ProcessTaskHandle<T> newConsumer = new ProcessTaskHandle<T>(this, processTask.Task, Messages, Progress);
            consumers.Insert(newConsumer);
            return newConsumer;
        }

        /// <summary>
        /// Similar to GenerateHandle, this allows for the progress / messages of this task to be reported and observed.
        /// However, the handle is not counted as a consumer, so releasing it does not lead to cancellation of this task.
        /// </summary>
        public IProcessTaskHandle<T> GenerateObserverHandle()
        {
            if (processState.Value == ProcessTaskState.Init)
            {
                throw new System.ArgumentException("TaskHandle should not GenerateObserverHandle before calling Setup.");
            }
            return new ProcessTaskHandle<T>(this, processTask.Task, Messages, Progress);
        }

        /// <summary>
        /// The event comes before Cancel, so a handler such as the pipeline store's sees the task's
        /// status before cancellation is requested. On a finished task, Cancel changes nothing
        /// beyond raising CancellationInvocationEvent.
        /// </summary>
        internal void ReleaseHandle(IProcessTaskHandle handle)
        {
            consumers.Remove(handle);
            if (consumers.Count == 0)
            {
                TaskReleasedEvent?.Invoke(this, System.EventArgs.Empty);
                if (IsCancellable)
                {
                    Cancel();
                }
            }
        }
    }
}
