/*
 * Exposes a named task pipeline without its result type. It offers the queued and live tasks as
 * notifying lists, whether it is issuing, the count of incomplete tasks, and calls to start or
 * pause issuing.
 */
#region

using Velletra.Base.Settings;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// A pipeline of any result type, as handed to ProcessPipelineGlobalHook listeners.
    /// </summary>
    public interface IProcessPipeline
    {
        string PipelineName { get; }
        IReadonlyNotifyList<IProcessPipelineTask> QueueTypeless { get; }
        IReadonlyNotifyList<IProcessPipelineTask> LiveTypeless { get; }
        IReadonlySetting<bool> PipelineIsIssuing { get; }
        IReadonlySetting<int> IncompleteTasks { get; }
        void BeginIssuing();
        void PauseIssuing();
    }

    public interface IProcessPipeline<T> : IProcessPipeline
    {
        void Enqueue(ProcessTask<T> pt, IReadonlySetting<int> priority);
    }
}
