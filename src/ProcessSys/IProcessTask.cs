#region

using System.Threading.Tasks;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// A task of any result type, as handed to ProcessTaskGlobalHook listeners.
    /// </summary>
    public interface IProcessTask
    {
        string ProcessName { get; }
        MessagesReport Messages { get; }
        ProgressStatus Progress { get; }
        Task UntypedTask { get; }
    }
}
