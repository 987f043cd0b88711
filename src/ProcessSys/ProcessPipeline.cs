/*
 * Runs queued ProcessTask jobs with a cap on how many are in flight at once. Enqueue either starts
 * a job immediately or places it in the work list. BeginIssuing fills the free slots, and each
 * completion frees a slot and issues the job FindBest picks by priority. Every change to the two
 * lists happens under lock(this). Nothing is issued from the queue until BeginIssuing is called.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Settings;

#endregion

namespace Velletra.Base.ProcessSys
{
    public class ProcessPipelineTask : IProcessPipelineTask
    {
        public ProcessPipelineTask(IReadonlySetting<int> priority, IProcessTaskHandle observerHandle)
        {
            this.priority = priority;
            this.ObserverHandle = observerHandle;
        }
        private readonly IReadonlySetting<int> priority;
        public IReadonlySetting<int> Priority => priority;
        public IProcessTaskHandle ObserverHandle { get; }
    }

    public class ProcessPipelineTask<T> : ProcessPipelineTask
    {
        /// <summary>
        /// Holds an observer handle rather than a consumer handle, so the pipeline's reference does
        /// not count among the consumers whose release raises TaskReleasedEvent.
        /// </summary>
        public ProcessPipelineTask(ProcessTask<T> pt, IReadonlySetting<int> priority) : base(priority, pt.GenerateObserverHandle())
        {
            this.ProcessTask = pt;
        }

        public ProcessTask<T> ProcessTask { get; }
        public IProcessTaskHandle<T> TypedObserverHandle => ObserverHandle as IProcessTaskHandle<T>;
    }

    public static class ProcessPipelineGlobalHook
    {
        /// <summary>
        /// Raised with a null sender from every ProcessPipeline constructor, so listeners learn of
        /// each pipeline as it is made.
        /// </summary>
        public static event EventHandler<IProcessPipeline> NewPipelineCreatedEvent;

        public static void InvokeNewPipelineCreated(IProcessPipeline pp)
        {
            NewPipelineCreatedEvent?.Invoke(null, pp);
        }
    }

    public class ProcessPipeline<T> : IProcessPipeline<T>
    {
        public string PipelineName { get; private set; } = "";
        private NotifyList<ProcessPipelineTask<T>> workList = new NotifyList<ProcessPipelineTask<T>>();
        public IReadonlyNotifyList<ProcessPipelineTask<T>> Queue => workList;
        public IReadonlyNotifyList<IProcessPipelineTask> QueueTypeless => workList;
        private NotifyList<ProcessPipelineTask<T>> liveList = new NotifyList<ProcessPipelineTask<T>>();
        public IReadonlyNotifyList<ProcessPipelineTask<T>> Live => liveList;
        public IReadonlyNotifyList<IProcessPipelineTask> LiveTypeless => liveList;
        public readonly int Parallelism = 1;
        public readonly bool RunOnThreadPool;
        private Setting<bool> pipelineIsIssuing = new Setting<bool>(false);
        public IReadonlySetting<bool> PipelineIsIssuing => pipelineIsIssuing;

        private IReadonlySetting<int> incompleteTasks;
        /// <summary>
        /// Created on first read and then kept: it adds the queued count to the live count, e.g. 3
        /// waiting and 2 running give 5.
        /// </summary>
        public IReadonlySetting<int> IncompleteTasks => incompleteTasks ?? (incompleteTasks = new MultiTranslatingSetting<int, int, int>(workList.CountSetting, liveList.CountSetting, (a, b) => a + b));

        /// <summary>
        /// The hook fires last, after all fields are set, so a listener sees the final name and
        /// limits.
        /// </summary>
        public ProcessPipeline(int simultaneousRuns = 1, bool runInThreadPool = true, string pipelineName = null)
        {
            this.Parallelism = simultaneousRuns;
            this.PipelineName = pipelineName ?? "Unnamed Pipeline";
            RunOnThreadPool = runInThreadPool;
            ProcessPipelineGlobalHook.InvokeNewPipelineCreated(this);
        }


        public void BeginIssuing()
        {
            lock (this)
            {
                if (pipelineIsIssuing.Value) return;
                pipelineIsIssuing.Value = true;
                // Fills every free slot at once, e.g. Parallelism 3 with 5 queued issues 3.
                // IssueNext may drop entries that are not Ready, and the Count check ends the loop
                // once nothing is left.
                while (workList.Count > 0 && liveList.Count < Parallelism)
                {
                    IssueNext();
                }
            }
        }

        public void PauseIssuing()
        {
            lock (this)
            {
                // This only stops further issuing: live jobs keep running, and their completions
                // leave the queue untouched until BeginIssuing.
                pipelineIsIssuing.Value = false;
            }
        }

        public void Enqueue(ProcessTask<T> pt, IReadonlySetting<int> priority = null)
        {
            lock (this)
            {
                var ppt = new ProcessPipelineTask<T>(pt, priority ?? new Setting<int>(0));
                // The job starts at once only when a slot is free and issuing is on; otherwise it
                // waits in workList, whatever its priority.
                if (liveList.Count < Parallelism && pipelineIsIssuing.Value)
                {
                    Execute(ppt);
                }
                else
                    workList.Add(ppt);
            }
        }

        /// <summary>
        /// Both list moves run synchronously before the first await, so they happen inside the
        /// caller's lock. A job started directly from Enqueue was never in workList.
        /// </summary>
        private async Task Execute(ProcessPipelineTask<T> pt)
        {
            liveList.Add(pt);
            workList.Remove(pt);
            // Execute runs the job on this thread up to its first await, still inside the lock;
            // ExecuteParallel hands it to the thread pool.
            if (RunOnThreadPool)
                await pt.ProcessTask.ExecuteParallel();
            else
                await pt.ProcessTask.Execute();
            // ExecuteAsync catches the job's own exceptions, so a failed or cancelled job still
            // reaches this line and frees its slot.
            ExecutionComplete(pt);
        }

        private void ExecutionComplete(ProcessPipelineTask<T> pt)
        {
            // lock(this) is reentrant, so this also works when a job finishes synchronously while
            // Enqueue or IssueNext still holds the lock on this thread.
            lock (this)
            {
                liveList.Remove(pt);
                if (workList.Any() && pipelineIsIssuing.Value)
                {
                    IssueNext();
                }
            }
        }

        private void IssueNext()
        {
            // Jobs that are no longer Ready, such as ones already started elsewhere, are discarded
            // here without being issued.
            workList.RemoveAll(w => w.ProcessTask.ProcessState.Value != ProcessTaskState.Ready);
            if (workList.Count == 0) return;
            // Priority is read at this point, not at Enqueue, so a priority setting that changes
            // while the job waits still counts.
            var best = workList.FindBest(w => w.Priority.Value);
            Execute(best);
        }
    }

    public static class ProcessPipelineExtensions
    {
        public static void Enqueue<T>(this IProcessPipeline<T> pps, ProcessTask<T> t)
        {
            pps.Enqueue(t, new Setting<int>(0));
        }

        /// <summary>
        /// Wraps a fixed int in a new Setting that nobody else holds, so this job's priority stays
        /// fixed.
        /// </summary>
        public static void Enqueue<T>(this IProcessPipeline<T> pps, ProcessTask<T> t, int priority)
        {
            pps.Enqueue(t, new Setting<int>(priority));
        }
    }
}
