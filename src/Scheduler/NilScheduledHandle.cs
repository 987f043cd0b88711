/*
 * Empty handle that ImmediateOnlyScheduler returns after running an action at once.
 */
namespace Velletra.Base.Scheduler
{
    public class NilScheduledHandle : IScheduledHandle
    {
		public NilScheduledHandle() { }
    }
}
