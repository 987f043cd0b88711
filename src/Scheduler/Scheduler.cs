/*
 * Runs timed actions against a stopwatch clock, either on a thread of its own, on a caller's
 * thread handed to it, or by manual stepping. Tasks wait in a heap of time bins or in an immediate
 * list. Inserting sets syncHandle; if the loop is waiting on the timer, inserting also stops the
 * timer and sets timerHandle so the loop wakes early. Each loop pass drains every bin due before
 * the stopwatch time, then either arms the timer for the next bin or sets timerHandle to go round
 * at once. UpdateToManualTime drops the stopwatch for good.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Velletra.Base.Collections;
using Velletra.Base.Core;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Velletra.Base.Scheduler
{
    public class Scheduler : IScheduler
    {
        public delegate void ExceptionForwardingDelegate(Exception e, string message);
        public event ExceptionForwardingDelegate ExceptionOccured;

        protected void OnExceptionOccured(Exception e, string msg)
        {
            if (ExceptionOccured != null)
                ExceptionOccured(e, msg);
        }

        Stopwatch stopwatch;
        System.Timers.Timer timer;

        Thread schedulerThread;

        /// <summary>
        /// True while the loop waits on the timer. Inserts and timer_Elapsed clear it, and only the
        /// one that finds it true sets timerHandle.
        /// </summary>
        bool schedulerThreadWaiting = false;

        /// <summary>
        /// Both handles are manual-reset and the loop waits for both. syncHandle stays set while
        /// work is queued, and timerHandle is set once the wait for the next bin is over.
        /// </summary>
        EventWaitHandle syncHandle;
        EventWaitHandle timerHandle;
        WaitHandle[] syncSet;

        double currentTime;

        Thread lastManualExecutedThread;

        private MinHeap<List<ScheduleTask>> taskQueue = new MinHeap<List<ScheduleTask>>();
        private List<ScheduleTask> immediateQueue = new List<ScheduleTask>();
        /// <summary>
        /// Tasks aiming within half a millisecond of an existing bin join that bin, and delays up
        /// to this value go to the immediate list instead.
        /// </summary>
        private double binningThreshold = 0.0005;
        private double startThreshold = 0.001;

        private List<TaskRecord> tasksToDo = new List<TaskRecord>();

        public double RealTime
        {
            get
            {
                // Falls back to the stored time once UpdateToManualTime has dropped the stopwatch,
                // so time then moves only by manual calls.
                return (stopwatch != null) ? stopwatch.Elapsed.TotalSeconds : currentTime;
            }
        }

        public double CurrentTime => currentTime;

        public Thread SchedulerThread => schedulerThread;

        private bool enableAutoSkipToNextTaskMode = false;

        /// <summary>
        /// If enabled, the scheduler will just invoke tasks as fast as possible,
        /// instead of waiting for their intended run time
        /// </summary>
        public bool EnableAutoSkipToNextTaskMode { get => enableAutoSkipToNextTaskMode; set => enableAutoSkipToNextTaskMode = value; }

        public bool IsEmpty => taskQueue.Count == 0;

        private ScheduleTask liveTask;
        public ScheduleTask LiveTask => liveTask;

        public bool IsRunning => schedulerThread != null;

        public Scheduler()
        {
            timer = new System.Timers.Timer();
            timer.Elapsed += timer_Elapsed;
            stopwatch = new Stopwatch();
            stopwatch.Start();
            syncHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            timerHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            syncSet = new WaitHandle[] { syncHandle, timerHandle };
        }

        /// <summary>
        /// Advance time to current scheduler time and then sync up scheduler time with current actual time
        /// Useful for rapid statework after a long operation to update state to current time quickly.
        /// </summary>
        public void UpdateForTime()
        {
            lastManualExecutedThread = Thread.CurrentThread;
            // Runs on the caller's thread, which the thread check accepts while no scheduler
            // thread is held.
            InvokeTasksBeforeTime(RealTime);
            UpdateCurrentTime();
        }

        /// <summary>
        /// Stops and drops the stopwatch, so RealTime reads currentTime from then on. Bins strictly
        /// before the given time run: with a time of 3.0, a bin at 3.0 waits for a later call.
        /// currentTime is set only after the drain, so tasks see the previous time.
        /// </summary>
        public void UpdateToManualTime(double setTimeToBe)
        {
            lastManualExecutedThread = Thread.CurrentThread;
            stopwatch?.Stop();
            stopwatch = null;

            InvokeTasksBeforeTime(setTimeToBe);
            currentTime = setTimeToBe;
        }

        /// <summary>
        /// A second start while a thread is held is logged and ignored.
        /// </summary>
        public void StartSchedulerThread()
        {
            if (schedulerThread != null)
            {
                DebugOutput.Out("sched", "Scheduler Thread already started. Ignoring second call.");
                return;
            }
            DebugOutput.Out("sched", "Scheduler thread starting.");
            // Each run keeps its own stop flag, so a run stopped from one of its tasks still ends
            // when another is started at once.
            var stop = abortScheduler = new StrongBox<bool>();
            var ts = new ThreadStart(() => SchedulerThreadFunction(stop));
            schedulerThread = new Thread(ts);
            schedulerThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                schedulerThread.SetApartmentState(ApartmentState.MTA);
            schedulerThread.Name = "Scheduler Thread";
            schedulerThread.Start();
        }

        /// <summary>
        /// Runs the loop on the caller until the shared stop flag is set. Stopping then only sets
        /// the flag and the handles, since no thread is held to join.
        /// </summary>
        public void ConsumeCurrentThreadForScheduling()
        {
            lastManualExecutedThread = Thread.CurrentThread;
            SchedulerThreadFunction();
        }

        /// <summary>
        /// This is the flag of the latest run. Only StartSchedulerThread makes a new one, so once
        /// it is set, SchedulerThreadFunction calls return at once until the next start.
        /// </summary>
        StrongBox<bool> abortScheduler = new StrongBox<bool>();

        public void StopSchedulerThread()
        {
            // Setting the flag together with both handles lets a loop blocked in WaitAll wake up
            // and see it.
            abortScheduler.Value = true;
            syncHandle.Set();
            timerHandle.Set();
            if (schedulerThread == null) return;
            try
            {
                syncHandle.Set();
                // Join on the current thread would never return, so a stop called from a task
                // leaves its own thread to end on the abort flag once the task returns; a thread
                // that does not join in time is interrupted out of its wait.
                if (schedulerThread != Thread.CurrentThread && !schedulerThread.Join(5000))
                {
                    schedulerThread.Interrupt();
                }
                schedulerThread = null;
            }
            catch (ThreadAbortException)
            { /* excellent */ }
            catch (ThreadInterruptedException)
            { /* excellent */ }
        }

        public void SchedulerThreadFunction()
        {
            SchedulerThreadFunction(abortScheduler);
        }

        /// <summary>
        /// WaitAll times out after 10 seconds and its result is ignored, so the loop checks its
        /// state at least that often. With both queues empty, it only refreshes currentTime and
        /// waits again.
        /// </summary>
        void SchedulerThreadFunction(StrongBox<bool> stop)
        {
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                timerHandle.Set();
                while (!stop.Value)
                {
                    WaitHandle.WaitAll(syncSet, 10000);
                    if (stop.Value) return;
                    // The loop is marked as waiting before timerHandle is reset, so any insert
                    // from here on sets timerHandle again and the next WaitAll returns.
                    schedulerThreadWaiting = true;
                    timerHandle.Reset();
                    if (taskQueue.Count == 0 && immediateQueue.Count == 0)
                    {
                        UpdateCurrentTime();
                        continue;
                    }
                    // Skip mode runs the head bin at once regardless of the clock, then sets
                    // timerHandle to go straight round.
                    if (enableAutoSkipToNextTaskMode)
                    {
                        InvokeNextTaskNow();
                        schedulerThreadWaiting = false;
                        timerHandle.Set();
                        continue;
                    }
                    // After the drain the head bin is checked: if it is more than startThreshold
                    // ahead, the timer is armed for the gap; otherwise timerHandle is set so the
                    // next pass runs it. With now at 10.0 and a bin at 10.25, the timer waits 250
                    // ms.
                    InvokeTasksBeforeTime(RealTime);
                    double nexttasktime, ttime;
                    lock (taskQueue)
                        nexttasktime = taskQueue.PeekKey();
                    ttime = RealTime;
                    if (nexttasktime > ttime + startThreshold)
                    {
                        double remaining = (nexttasktime - ttime);
                        lock (timer)
                        {
                            schedulerThreadWaiting = true;
                            // The interval is in milliseconds with a floor of 0.001, since
                            // System.Timers.Timer rejects intervals of zero or less.
                            timer.Interval = System.Math.Max(remaining * 1000f, 0.001);
                            timer.Start();
                            continue;
                        }
                    }
                    schedulerThreadWaiting = false;
                    timerHandle.Set();
                }
            }
            catch (ThreadAbortException)
            { /* excellent */ }
            catch (ThreadInterruptedException)
            { /* excellent */ }
        }

        /// <summary>
        /// Runs on a timer thread and holds the same lock the loop uses to arm the timer. It stops
        /// the timer, and wakes the loop only if the loop is still marked as waiting.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (timer)
            {
                timer.Stop();
                if (schedulerThreadWaiting) timerHandle.Set();
                schedulerThreadWaiting = false;
            }
        }
        /// <summary>
        /// A bin is due only when its key is strictly earlier than the given time, with no start
        /// margin, and each task taken is marked Queued.
        /// </summary>
        private void InvokeTasksBeforeTime(double time)
        {
            // A run stopped from a task may still hold the list while the next run starts.
            var localtasks = Interlocked.Exchange(ref tasksToDo, null) ?? new List<TaskRecord>();
            localtasks.Clear();

            lock (taskQueue)
            {
                while (taskQueue.Count > 0)
                {
                    if (taskQueue.Count > 0)
                    {
                        double nextTaskTime = taskQueue.PeekKey();
                        if (nextTaskTime >= time) break;
                        foreach (var t in taskQueue.Pop())
                        {
                            localtasks.Add(new TaskRecord() { task = t, invokationTime = nextTaskTime });
                            t.MarkAsQueued();
                        }                           
                    }
                }
                // Resetting syncHandle when nothing is left makes the loop's WaitAll block until
                // an insert sets it again.
                if (taskQueue.Count == 0 && immediateQueue.Count == 0)
                    syncHandle.Reset();
            }

            // Runs outside the heap lock so that tasks can insert more work. Immediates run before
            // the timed tasks.
            try
            {
                ExecuteImmediates();

                foreach (var t in localtasks)
                    InvokeTask(t.task, t.invokationTime);
            }
            finally
            {
                // Put back also when Stop interrupts a task, so a restarted thread finds the list.
                localtasks.Clear();
                tasksToDo = localtasks;
            }
        }

        /// <summary>
        /// Pops only the head bin, without comparing its time to the clock, and skips null entries.
        /// While the stopwatch exists, InvokeTask then sets currentTime to that bin's time.
        /// </summary>
        private void InvokeNextTaskNow()
        {
            if (taskQueue.Count == 0) return;

            List<TaskRecord> tasks = new List<TaskRecord>();

            lock (taskQueue)
            {
                var invokationTime = taskQueue.PeekKey();
                foreach (var t in taskQueue.Pop())
                    if(t!=null)
                    {
                        tasks.Add(new TaskRecord() { task = t, invokationTime = invokationTime });
                        t.MarkAsQueued();
                    }
            }

            foreach (var t in tasks)
                InvokeTask(t.task, t.invokationTime);
        }

        class TaskRecord
        {
            public ScheduleTask task;
            public double invokationTime;
        }

        /// <summary>
        /// In normal mode, currentTime follows the stopwatch before each task. In skip mode it
        /// jumps to the task's intended time, so tasks see time step from bin to bin. The
        /// ExecuteImmediates call afterwards resets currentTime to RealTime.
        /// </summary>
        private void InvokeTask(ScheduleTask task, double invokationTime)
        {
            if (!enableAutoSkipToNextTaskMode)
                UpdateCurrentTime();
            else if (stopwatch != null)
                currentTime = invokationTime;
            ExecuteTaskCarefully(task, invokationTime);
            ExecuteImmediates();
        }

        /// <summary>
        /// Refreshes currentTime first. It then loops until a check finds the list empty: each pass
        /// copies and clears the list under its lock, so immediates queued by other immediates also
        /// run.
        /// </summary>
        private void ExecuteImmediates()
        {
            UpdateCurrentTime();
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

        /// <summary>
        /// Abort and interrupt exceptions are rethrown so that a stop can end the loop. Any other
        /// exception is logged with the task name and raised through ExceptionOccured, and the
        /// drain goes on.
        /// </summary>
        private void ExecuteTaskCarefully(ScheduleTask task, double invokationTime)
        {
            try
            {
                liveTask = task;
                task.Invoke(this, invokationTime);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception e)
            {
                DebugOutput.Error(string.Format("Exception from task {0}: {1}", task.TaskName, e));
                OnExceptionOccured(e, "Exception from task: " + task.Invokation);
            }
            finally
            {
                liveTask = null;
            }
        }

        /// <summary>
        /// Binning works as in the manual scheduler, but against RealTime, so a task added during a
        /// drain counts its delay from the stopwatch, not from currentTime. A non-finite target is
        /// logged and the task dropped, yet the handles below are still set.
        /// </summary>
        private ScheduleTask InsertTask(ScheduleTask task)
        {
            double desiredtime;
            lock (taskQueue)
            {
                desiredtime = task.CalculateDesiredRelativeInvokeTime() + RealTime;
                if (double.IsNaN(desiredtime) || double.IsInfinity(desiredtime))
                {
                    DebugOutput.Error("Non-finite task time detected. Task '" + task.TaskName + "' will be ignored.");
                }
                else
                {
                    List<ScheduleTask> tasks;
                    if (taskQueue.Find((time) => System.Math.Abs(time - desiredtime) < binningThreshold, out tasks))
                    {
                        tasks.Add(task);
                    }
                    else
                    {
                        tasks = new List<ScheduleTask>();
                        tasks.Add(task);
                        taskQueue.Insert(desiredtime, tasks);
                    }
                }
            }
            // Wakes the loop: syncHandle marks queued work. If the loop is waiting on the timer,
            // the timer is stopped and timerHandle set, so the loop rechecks the head bin early.
            syncHandle.Set();
            if (schedulerThreadWaiting)
            {
                schedulerThreadWaiting = false;
                lock (timer)
                    timer.Stop();
                timerHandle.Set();
            }
            return task;
        }

        public IScheduledHandle InsertTaskImmediate(Action action, [System.Runtime.CompilerServices.CallerMemberName] string taskName = "")
        {
            var st = new ScheduleTaskSingle(0f, action) { TaskName = taskName };
            lock (immediateQueue)
            {
                immediateQueue.Add(st);
            }
            syncHandle.Set();
            if (schedulerThreadWaiting)
            {
                schedulerThreadWaiting = false;
                lock (timer)
                    timer.Stop();
                timerHandle.Set();
            }
            return st;
        }

        /// <summary>
        /// Delays up to 0.0005, zero and negative ones included, go to the immediate list and skip
        /// the heap.
        /// </summary>
        public IScheduledHandle InsertTask(double delay, Action action, [System.Runtime.CompilerServices.CallerMemberName] string taskName = "")
        {
            if (delay <= binningThreshold)
                return InsertTaskImmediate(action, taskName);
            ScheduleTask st = new ScheduleTaskSingle(delay, action) { TaskName = taskName };
            return InsertTask(st);
        }

        /// <summary>
        /// Only flags the task; it stays in its bin and is skipped when invoked. A handle of any
        /// other type is ignored.
        /// </summary>
        public void RemoveTask(IScheduledHandle handle)
        {
            if (handle is not ScheduleTask t) return;
            t.CancelExecution = true;
        }

        public void AssertIsInSchedulerThread()
        {
            // The check always passes; it never throws.
            if (SchedulerThread == null) return;
        }

        /// <summary>
        /// While a scheduler thread is held, only that thread passes. Otherwise only the thread of
        /// the last UpdateForTime, UpdateToManualTime or ConsumeCurrentThreadForScheduling call
        /// passes; before any such call, every thread throws.
        /// </summary>
        public void ThrowIfNotInSchedulerThread()
        {
            if(SchedulerThread != null)
            {
                if(Thread.CurrentThread != SchedulerThread)
                    throw new ApplicationException("Current Thread is '" + Thread.CurrentThread.Name + "', not '" + SchedulerThread.Name + "'");
                return;
            }   
        
            if(Thread.CurrentThread != lastManualExecutedThread)
                throw new ApplicationException("Current Thread is '" + Thread.CurrentThread.Name + "', not '" + (lastManualExecutedThread?.Name ?? "nil") + "'");
        }

        public void RemoveTask(ScheduleTask advanceTask)
        {
            if (advanceTask == null) return;
            advanceTask.CancelExecution = true;
        }

        private void UpdateCurrentTime()
        {
            currentTime = RealTime;
        }

        /// <summary>
        /// Throws only when the task sits in no bin and is still Waiting. Drained tasks are marked
        /// Queued before they run, so they pass even after they leave the heap.
        /// </summary>
        public void AssertTaskIsPresentOrComplete(IScheduledHandle h)
        {
            var sh = h as ScheduleTask;
            lock (taskQueue)
            {
                var found = taskQueue.FindValue(v => v.Any(a => a == sh));
                if (!found)
                {
                    if (sh.Status == ScheduleTask.TaskStatus.Waiting)
                    {
                        throw new ApplicationException("Task Not Found");
                    }
                }
            }
        }
    }
}
