#region

using System.Threading;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// What a running job reports its progress and messages to, and reads its cancellation from.
    /// </summary>
    public interface IProcessFeedback
    {
        ProgressStatus Progress { get; }
        MessagesReport Messages { get; }
        CancellationToken CancelToken { get; }
    }
}
