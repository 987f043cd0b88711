using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velletra.Base.Scheduler
{
public static class SchedulerExtensions
{
	/// <summary>
	/// Inserts an action into the scheduler, and does not return until it has been processed by the scheduler
	/// Callable from non-scheduler contexts only
	/// </summary>
	public static void InsertTaskImmediateAndWait(this IScheduler scheduler, Action action, [System.Runtime.CompilerServices.CallerMemberName] string taskName="")
	{
		bool done = false;
		scheduler.InsertTaskImmediate(()=>
		{
			// Set also when the action throws, so the caller does not wait forever.
			try { action?.Invoke(); }
			finally { done = true; }
		}, taskName);
		while (!done)
			System.Threading.Thread.Sleep(10);
	}

	/// <summary>
	/// Converts a scheduler thread function into a function that can be invoked in a task
    /// Useful for running network operations on a worker thread
	/// </summary>
	public static Task<T> InsertAsSyncTask<T>(this IScheduler scheduler, double delay, Func<T> action, [System.Runtime.CompilerServices.CallerMemberName] string taskName="")
	{
		var tcs = new TaskCompletionSource<T>();
		scheduler.InsertTask(delay, () =>
		{
			try
			{
				tcs.SetResult(action());
			}
			catch (Exception e)
			{
				tcs.SetException(e);
			}
		}, "InsertAsSyncTask");
		return tcs.Task;
	}
    public static Task<T> InsertAsSyncTaskImmediate<T>(this IScheduler scheduler, Func<T> action, [System.Runtime.CompilerServices.CallerMemberName] string taskName="")
	{
		var tcs = new TaskCompletionSource<T>();
		scheduler.InsertTaskImmediate(() =>
		{
			try
			{
				var result = action();
				// SetResult throws if the task is already completed. That case is ignored here.
				try
				{
                    tcs.SetResult(result);
				}
				catch (Exception)
				{
					//Happens when the task has been cancelled already, don't error in this case.
					return;
				}
			}
			catch (Exception e)
			{
				tcs.SetException(e);
			}
		}, "InsertAsSyncTaskImmediate");
		return tcs.Task;
	}

	/// <summary>
    /// Schedules a function that returns a Task into a task on the scheduler to be executed rather than executing the
    /// function directly.
	/// </summary>
	public static Task InsertAsAsyncTaskImmediate(this IScheduler scheduler, Func<Task> action, [System.Runtime.CompilerServices.CallerMemberName] string taskName="")
	{
		var tcs = new TaskCompletionSource<bool>();
		scheduler.InsertTaskImmediate(() =>
		{
			// The continuation runs on whatever thread completes the task. Only a successful
			// result is sent back through the scheduler. Faults and cancellation complete the task
			// directly, as does an exception the function throws before it returns a task.
			Task started;
			try { started = action(); }
			catch (Exception e) { tcs.TrySetException(e); return; }
			started.ContinueWith((task) =>
			{
				if(task.IsCanceled)
					tcs.TrySetCanceled();
				else if(task.IsFaulted)
					tcs.TrySetException(task.Exception);
				else
				{
					scheduler.InsertTaskImmediate(()=> tcs.SetResult(true),"InsertAsAsyncTaskImmediate");
				}
			});
		}, "InsertAsAsyncTaskImmediate");
		return tcs.Task;
	}
    public static Task<T> InsertAsAsyncTaskImmediate<T>(this IScheduler scheduler, Func<Task<T>> action, [System.Runtime.CompilerServices.CallerMemberName] string taskName="")
	{
		var tcs = new TaskCompletionSource<T>();
		scheduler.InsertTaskImmediate(() =>
		{
			Task<T> started;
			try { started = action(); }
			catch (Exception e) { tcs.TrySetException(e); return; }
			started.ContinueWith((task) =>
			{
				if(task.IsCanceled)
					tcs.TrySetCanceled();
				else if(task.IsFaulted)
					tcs.TrySetException(task.Exception);
				else
				{
					var res = task.Result;

					scheduler.InsertTaskImmediate(()=> tcs.SetResult(res), "InsertAsAsyncTaskImmediate");
				}
			});
		}, "InsertAsAsyncTaskImmediate");
		return tcs.Task;
	}
	
	/// <summary>
	/// Switch from worker thread to scheduler thread when awaiting
	/// </summary>
	public static ThreadSwitchAwaitable ToSchedulerThread(this IScheduler scheduler)
	{
		// The code after the await is itself handed to the scheduler, however late the await comes.
		return new ThreadSwitchAwaitable(continuation => scheduler.InsertTaskImmediate(continuation, "ToSchedulerThread"));
	}

	/// <summary>
	/// Switch from scheduler thread to worker thread when awaiting
	/// </summary>
	public static ThreadSwitchAwaitable ToWorkerThread(this IScheduler scheduler)
	{
		return new ThreadSwitchAwaitable(continuation => Task.Run(continuation));
	}
}

/// <summary>
/// Awaitable that never completes inline: the code after the await is handed to the given post.
/// </summary>
public readonly struct ThreadSwitchAwaitable : INotifyCompletion
{
	readonly Action<Action> post;
	public ThreadSwitchAwaitable(Action<Action> post) { this.post = post; }
	public ThreadSwitchAwaitable GetAwaiter() => this;
	public bool IsCompleted => false;
	public void OnCompleted(Action continuation) => post(continuation);
	public void GetResult() { }
}
}
