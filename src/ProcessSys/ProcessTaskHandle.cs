/*
 * Gives a consumer or observer a view of one ProcessTask: its shared result task, messages and
 * progress. Release hands the handle back so the task can count its remaining consumers.
 */
#region

using System.Threading.Tasks;

#endregion

namespace Velletra.Base.ProcessSys
{
    internal class ProcessTaskHandle<T> : IProcessTaskHandle<T>
    {
        private ProcessTask<T> process;
        private readonly Task<T> processTask;
        public IMessagesReportView Messages { get; }
        public IProgressStatusView Progress { get; }
        public string Name => process.ProcessName;

        public ProcessTaskHandle(ProcessTask<T> process, Task<T> processTask, IMessagesReportView msg, IProgressStatusView prog)
        {
            this.process = process;
            this.processTask = processTask;
            Messages = msg;
            Progress = prog;
        }

        public void Release()
        {
            process.ReleaseHandle(this);
        }
        public Task<T> Task => processTask;
        public Task TaskUntyped => processTask;
    }
}
