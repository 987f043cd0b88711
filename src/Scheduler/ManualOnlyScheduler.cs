/*
 * Runs scheduled actions only when a caller moves its clock; it has no thread or timer of its own.
 * Delayed actions go into a heap of bins keyed by absolute time, and near-zero delays go into an
 * immediate list. UpdateToTime sets the clock, takes every bin due before the new time plus a
 * start margin, and runs those bins. It flushes the immediate list before the first task and after
 * each one. The thread checks accept only the thread of the last UpdateToTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Velletra.Base.Collections;
using Velletra.Base.Core;

namespace Velletra.Base.Scheduler
{
    public class ManualOnlyScheduler : IScheduler
    {
        public delegate void ExceptionForwardingDelegate(Exception e, string message);
        public event ExceptionForwardingDelegate ExceptionOccured;

        protected void OnExceptionOccured(Exception e, string msg)
        {
            if (ExceptionOccured != null)
                ExceptionOccured(e, msg);
        }


        /// <summary>
        /// Each heap entry is a bin of tasks whose target times fall within binningThreshold of the
        /// bin's key, so those tasks run together in insertion order.
        /// </summary>
        private MinHeap<List<ScheduleTask>> taskQueue = new MinHeap<List<ScheduleTask>>();
        private List<ScheduleTask> immediateQueue = new List<ScheduleTask>();
        private double binningThreshold = 0.001;
        /// <summary>
        /// This is the start margin used while draining: with the clock set to 2.0, a bin at 2.0005
        /// runs now, while one at 2.0015 waits.
        /// </summary>
        private double startThreshold = 0.001;

        public double RealTime => currentTime;
        public double CurrentTime => currentTime;
        public bool IsEmpty => taskQueue.Count == 0;

        private ScheduleTask liveTask;
        public ScheduleTask LiveTask => liveTask;

        public ManualOnlyScheduler()
        {
            currentTime = 0.0;
        }

        /// <summary>
        /// The clock is set before the drain, so tasks inserted while it runs count their delay
        /// from the new time.
        /// </summary>
        public void UpdateToTime(double setTimeToBe)
        {
            currentTime = setTimeToBe;
            InvokeTasksBeforeTime(setTimeToBe);
        }

        private List<TaskRecord> tasksToDo = new List<TaskRecord>();

        private void InvokeTasksBeforeTime(double time)
        {
            lastManualExecutedThread = Thread.CurrentThread;
            var localtasks = tasksToDo;
            tasksToDo = null;
            localtasks.Clear();
            // Bins are collected under the lock and run after it is released, so tasks can insert
            // more work. Each record keeps its bin key, which is passed to the task as its
            // intended time.
            lock (taskQueue)
            {
                while (taskQueue.Count > 0)
                {
                    if(taskQueue.Count > 0)
                    {
                        double nextTaskTime = taskQueue.PeekKey();
                        if (nextTaskTime >= (time + startThreshold)) break;
                        foreach(var t in taskQueue.Pop())
                            localtasks.Add(new TaskRecord() { task = t, invokationTime = nextTaskTime });
                    }
                }
            }

            ExecuteImmediates();

            foreach (var t in localtasks)
                InvokeTask(t.task, t.invokationTime);

            localtasks.Clear();
            tasksToDo = localtasks;
        }



        private void InvokeTask(ScheduleTask task, double invokationTime)
        {
            ExecuteTaskCarefully(task, invokationTime);
            ExecuteImmediates();
        }

        /// <summary>
        /// Repeats until a check finds the list empty, since immediates may queue more immediates.
        /// Each pass copies and clears the list under its lock, then runs the copy outside the
        /// lock.
        /// </summary>
        private void ExecuteImmediates()
        {
            bool any;
            lock (immediateQueue)
                any = immediateQueue.Any();
            while (any)
            {
                List<ScheduleTask> immediates;
                lock (immediateQueue)
                {
                    immediates = new List<ScheduleTask>(immediateQueue);
                    immediateQueue.Clear();
                }
                foreach (var task in immediates)
                    ExecuteTaskCarefully(task, currentTime);
                lock (immediateQueue)
                    any = immediateQueue.Any();
            }
        }

        const double REPORT_THRESHOLD = 0.2;

        

        /// <summary>
        /// Exceptions are logged and raised through ExceptionOccured instead of propagating, so the
        /// drain goes on. The clock only changes through UpdateToTime, so the long-run report fires
        /// only when the task itself moves the clock by more than 0.2.
        /// </summary>
        private void ExecuteTaskCarefully(ScheduleTask task, double invokationTime)
        {
            double time = currentTime;
            try
            {
                liveTask = task;
                task.Invoke(this, invokationTime);
            }
            catch (Exception e)
            {
                DebugOutput.Error("Exception from task: " + e.ToString());
                OnExceptionOccured(e, "Exception from task: " + task.Invokation);
            }
            finally
            {
                if ((currentTime - time) > REPORT_THRESHOLD)
                    DebugOutput.Info("Scheduled Task running long: " + liveTask.TaskName + " took " + (currentTime - time).ToString("F3") + "s");

                liveTask = null;
            }
        }

        /// <summary>
        /// The target is the task's delay plus the clock; a NaN or infinite target leaves the task
        /// unqueued but still returned. A target within binningThreshold of a bin's key joins that
        /// bin: next to a bin at 5.0, a task aiming at 5.0004 runs at 5.0.
        /// </summary>
        private ScheduleTask InsertTask(ScheduleTask task)
        {
            double desiredtime;
            lock (taskQueue)
            {
                desiredtime = task.CalculateDesiredRelativeInvokeTime() + RealTime;
                if (double.IsNaN(desiredtime) || double.IsInfinity(desiredtime)) return task;
                List<ScheduleTask> tasks;
                if (taskQueue.Find((time) => System.Math.Abs(time - desiredtime) < binningThreshold, out tasks))
                {
                    tasks.Add(task);
                    return task;
                }
                tasks = new List<ScheduleTask>();
                tasks.Add(task);
                taskQueue.Insert(desiredtime, tasks);
                return task;
            }
        }

        public IScheduledHandle InsertTaskImmediate(Action action, [System.Runtime.CompilerServices.CallerMemberName] string taskName = "")
        {
            var st = new ScheduleTaskSingle(0f, action) { TaskName = taskName };
            lock (immediateQueue)
            {
                immediateQueue.Add(st);
            }
            return st;
        }

        /// <summary>
        /// Delays up to binningThreshold, zero and negative ones included, go to the immediate list
        /// and run at the next UpdateToTime.
        /// </summary>
        public IScheduledHandle InsertTask(double delay, Action action, [System.Runtime.CompilerServices.CallerMemberName] string taskName = "")
        {
            if (delay <= binningThreshold)
                return InsertTaskImmediate(action, taskName);

            ScheduleTask st = new ScheduleTaskSingle(delay, action) { TaskName = taskName };
            return InsertTask(st);
        }

        /// <summary>
        /// Only sets the cancel flag; the task stays queued and is skipped when invoked. Handles of
        /// any other type are ignored.
        /// </summary>
        public void RemoveTask(IScheduledHandle handle)
        {
            if (handle is not ScheduleTask t) return;
            t.CancelExecution = true;
        }

        Thread lastManualExecutedThread;

        /// <summary>
        /// Before the first UpdateToTime the recorded thread is null, so this check and the one
        /// below throw on every thread.
        /// </summary>
        public void AssertIsInSchedulerThread()
        {
            if (Thread.CurrentThread != lastManualExecutedThread) throw new ApplicationException("Not in scheduler thread!");
        }

        public void ThrowIfNotInSchedulerThread()
        {
            if (Thread.CurrentThread != lastManualExecutedThread) throw new ApplicationException("Not in scheduler thread!");
        }

        public void RemoveTask(ScheduleTask advanceTask)
        {
            if (advanceTask == null) return;
            advanceTask.CancelExecution = true;
        }


        double currentTime;

        private class TaskRecord
        {
            public ScheduleTask task;
            public double invokationTime;
        }
    }
}
