/*
 * Turns operations written with success and error callbacks into Tasks by handing them callbacks
 * that complete a TaskCompletionSource. The forms without a result complete with a placeholder
 * true and are returned as a plain Task. The generic forms pass the value given to the success
 * callback through as the task's result. Extra arguments are forwarded ahead of the two callbacks,
 * and ErrorT narrows the exception type the error callback accepts.
 */
using System;
using System.Threading.Tasks;

namespace Velletra.Base.ProcessSys
{
    // cb *might* not be a context-safe continuation
    public static class Taskify<ErrorT>
        where ErrorT : Exception
    {
        /// <summary>
        /// exec runs synchronously inside ToTask, so an exception that exec throws itself escapes
        /// from ToTask rather than faulting the returned task; only the error callback faults it.
        /// </summary>
        public static Task ToTask(Action<Action, Action<ErrorT>> exec /* Success, Error*/)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // Either callback completes the task once; a second call to either one throws
            // InvalidOperationException inside exec's own code at that call.
            exec(() => tcs.SetResult(true), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        public static Task ToTask<P>(Action<P, Action, Action<ErrorT>> exec /* Success, Error*/, P param)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            exec(param, () => tcs.SetResult(true), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        public static Task ToTask<P1, P2>(Action<P1, P2, Action, Action<ErrorT>> exec /* Success, Error*/, P1 p1, P2 p2)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            exec(p1, p2, () => tcs.SetResult(true), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        public static Task ToTask<P1, P2, P3>(Action<P1, P2, P3, Action, Action<ErrorT>> exec /* Success, Error*/, P1 p1, P2 p2, P3 p3)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            exec(p1, p2, p3, () => tcs.SetResult(true), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        /// <summary>
        /// The value handed to the success callback becomes the task's result; the overloads below
        /// only forward extra arguments in front of the callbacks.
        /// </summary>
        public static Task<R> ToTask<R>(Action<Action<R>, Action<ErrorT>> exec /* Callback, Error*/)
        {
            TaskCompletionSource<R> tcs = new TaskCompletionSource<R>();
            exec((r) => tcs.SetResult(r), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        public static Task<R> ToTask<P, R>(Action<P, Action<R>, Action<ErrorT>> exec /* Callback, Error*/, P param)
        {
            TaskCompletionSource<R> tcs = new TaskCompletionSource<R>();
            exec(param, (r) => tcs.SetResult(r), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        public static Task<R> ToTask<P1, P2, R>(Action<P1, P2, Action<R>, Action<ErrorT>> exec /* Callback, Error*/, P1 p1, P2 p2)
        {
            TaskCompletionSource<R> tcs = new TaskCompletionSource<R>();
            exec(p1, p2, (r) => tcs.SetResult(r), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        public static Task<R> ToTask<P1, P2, P3, R>(Action<P1, P2, P3, Action<R>, Action<ErrorT>> exec /* Callback, Error*/, P1 p1, P2 p2, P3 p3)
        {
            TaskCompletionSource<R> tcs = new TaskCompletionSource<R>();
            exec(p1, p2, p3, (r) => tcs.SetResult(r), (err) => tcs.SetException(err));
            return tcs.Task;
        }

        public static Task<R> ToTask<P1, P2, P3, P4, R>(Action<P1, P2, P3, P4, Action<R>, Action<ErrorT>> exec /* Callback, Error*/, P1 p1, P2 p2, P3 p3, P4 p4)
        {
            TaskCompletionSource<R> tcs = new TaskCompletionSource<R>();
            exec(p1, p2, p3, p4, (r) => tcs.SetResult(r), (err) => tcs.SetException(err));
            return tcs.Task;
        }
    }
}
