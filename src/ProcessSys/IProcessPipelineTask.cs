#region

using Velletra.Base.Settings;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// A task held by a pipeline, with its priority and a handle to observe it.
    /// </summary>
    public interface IProcessPipelineTask
    {
        IReadonlySetting<int> Priority { get; }
        IProcessTaskHandle ObserverHandle { get; }
    }
}
