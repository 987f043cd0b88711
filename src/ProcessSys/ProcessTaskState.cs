namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// The stages of a ProcessTask, in order; Completed, Cancelled and Failed are final.
    /// </summary>
    public enum ProcessTaskState
    {
        Init,
        Ready,
        Running,
        Completed,
        Cancelled,
        Failed,
    }
}
