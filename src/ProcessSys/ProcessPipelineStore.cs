/*
 * Turns keyed requests into shared pipeline jobs, so each key is computed once while someone still
 * holds a handle. Request returns a new consumer handle on a cached ProcessTask, or builds one
 * from the subclass's DescribeTask and Process and enqueues it. When the last consumer handle is
 * released, the entry leaves the cache and any finished result goes to Release. Flush drops every
 * entry at once. All cache changes happen under lock(this).
 */
#region

using Velletra.Base.Core;
using Velletra.Base.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#endregion

namespace Velletra.Base.ProcessSys
{
    public abstract class ProcessPipelineStore<K, V> : IProcessPipelineStore<K, V>
        where V : class
    {
        protected ProcessPipeline<V> pipeline;
        public ProcessPipeline<V> Pipeline => pipeline;
        /// <summary>
        /// Holds one ProcessTask per key until its consumers are all released or Flush runs.
        /// </summary>
        private Dictionary<K, ProcessTask<V>> taskCache = new Dictionary<K, ProcessTask<V>>();
        private IProcessFeedback ppsLog;

        protected ProcessPipelineStore(ProcessPipeline<V> pipeline)
        {
            this.pipeline = pipeline;
            ppsLog = Logger.LoggerTask.LogTask($"PipelineStore - {pipeline.PipelineName}");
        }

        protected abstract ProgressStep DescribeTask(K k, string providedDescription);
        protected abstract Task<V> Process(K  k, IProcessFeedback pf);

        /// <summary>
        /// A repeat request for a cached key ignores jobDescription and priority and just adds a
        /// consumer to the existing task.
        /// </summary>
        public IProcessTaskHandle<V> Request(K k, string jobDescription, IReadonlySetting<int> priority)
        {
            lock (this)
            {
                ppsLog?.Messages.DInfo($"Req: {k}");
                if (taskCache.TryGetValue(k, out var ptcached))
                {
                    return ptcached.GenerateHandle();
                }

                var step = DescribeTask(k, jobDescription);
                var pt = new ProcessTask<V>(step.StepName);
                // The feedback overload makes the task cancellable, which Flush relies on, since
                // Cancel throws for a task that is not cancellable.
                pt.Setup(feedback =>
                {
                    ppsLog?.Messages.DInfo($"Process: {k}");
                    return Process(k, feedback);
                }, step);
                // Fires once the last consumer handle is released, taking the entry out of the
                // cache if it is still this task's.
                pt.TaskReleasedEvent += delegate
                {
                    PtOnTaskReleasedEvent(k, pt);
                };
                pipeline.Enqueue(pt, priority);
                // Add cannot meet a duplicate key, because the lookup above returned early for
                // cached keys and the lock is held throughout.
                taskCache.Add(k, pt);
                return pt.GenerateHandle();
            }
        }

        private void PtOnTaskReleasedEvent(K k, ProcessTask<V> pt)
        {
            lock (this)
            {
                ppsLog?.Messages.DInfo($"Release: {k}");
                // After a Flush or release the key may hold a newer task, which is left alone.
                if (taskCache.TryGetValue(k, out var ptcached) && ptcached == pt)
                {
                    // Only a result that was actually produced is released; a faulted or cancelled
                    // task has no Result to hand over.
                    if (ptcached.Task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                    {
                        Release(k, ptcached.Task.Result);
                    }
                    taskCache.Remove(k);
                }
            }
        }

        /// <summary>
        /// By default this disposes IDisposable values; a subclass can override it for values that
        /// need other cleanup or none.
        /// </summary>
        protected virtual void Release(K k, V v)
        {
            if (v is IDisposable d)
                d.Dispose();
        }

        /// <summary>
        /// Cancels pending work, releases finished results and empties the cache. Later
        /// TaskReleasedEvent callbacks then find no entry and release nothing a second time.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                foreach (var r in taskCache)
                {
                    if (!r.Value.Task.IsCompleted)
                    {
                        // The check is only IsCompleted, so a job still queued in the pipeline
                        // also has its token cancelled and skips its work when issued.
                        r.Value.Cancel();
                    }

                    // This is checked after Cancel: a task that already completed is unaffected by
                    // cancellation, and its result is still released.
                    if (r.Value.Task.Status == TaskStatus.RanToCompletion)
                    {
                        Release(r.Key, r.Value.Task.Result);
                    }
                }

                taskCache.Clear();
            }
        }
    }

    public static class ProcessPipelineStoreExtensions
    {
        public static IProcessTaskHandle<V> Request<K, V>(this IProcessPipelineStore<K, V> pps, K k, string jobDescription)
            where V : class
        {
            return pps.Request(k, jobDescription, new Setting<int>(0));
        }

        public static IProcessTaskHandle<V> Request<K, V>(this IProcessPipelineStore<K, V> pps, K k, string jobDescription, int priority)
            where V : class
        {
            return pps.Request(k, jobDescription, new Setting<int>(priority));
        }
    }
}
