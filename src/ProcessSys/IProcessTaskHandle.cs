#region

using System.Threading.Tasks;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// A consumer's view of a task; Release tells the task that this consumer no longer needs it.
    /// </summary>
    public interface IProcessTaskHandle
    {
        IMessagesReportView Messages { get; }
        IProgressStatusView Progress { get; }
        string Name { get; }
        Task TaskUntyped { get; }
        void Release();
    }

    public interface IProcessTaskHandle<T> : IProcessTaskHandle
    {
        Task<T> Task { get; }
    }
}
