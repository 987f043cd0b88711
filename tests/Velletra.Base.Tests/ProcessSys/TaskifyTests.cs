/*
 * Checks that callback-style functions become awaitable results. Taskify maps the success callback
 * to the task's result and the error callback to a faulted task. ProcessTask does the same through
 * Setup, GenerateHandle and Execute. The handle is taken before Execute, so its Task reports the
 * outcome.
 */
using System;
using System.Threading.Tasks;
using Velletra.Base.ProcessSys;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    [Collection(GlobalHooks.Name)]
    public class TaskifyTests
    {
        [Fact]
        public async Task CallbacksBecomeTasks()
        {
            Assert.Equal(42, await Taskify<Exception>.ToTask<int>((cb, err) => cb(42)));
            await Assert.ThrowsAsync<TimeoutException>(() => Taskify<Exception>.ToTask<int>((cb, err) => err(new TimeoutException())));

            var pt = new ProcessTask<int>("Callback");
            // The parameter 21 reaches the callback as p, so the handle's result is 21 * 2 = 42.
            pt.Setup<int, int>((p, cb, err) => cb(p * 2), 21, new ProgressStep("Callback"));
            var h = pt.GenerateHandle();
            await pt.Execute().WaitAsync(GlobalHooks.Timeout);
            Assert.Equal(42, await h.Task);

            var failing = new ProcessTask<int>("CallbackError");
            failing.Setup<int>((cb, err) => err(new TimeoutException()), new ProgressStep("CallbackError"));
            var fh = failing.GenerateHandle();
            await failing.Execute().WaitAsync(GlobalHooks.Timeout);
            await Assert.ThrowsAsync<TimeoutException>(() => fh.Task);
            // An error from the callback also sets the task's own state to Failed, not only the
            // handle's Task.
            Assert.Equal(ProcessTaskState.Failed, failing.ProcessState.Value);
        }
    }
}
