/*
 * Builds IProcessFeedback objects that carry no cancellation, and sends their messages and
 * progress either to debug output or to a caller's callback. FakeProcessFeedback pairs new
 * progress and message holders with CancellationToken.None. Each factory method creates one,
 * attaches listeners to it, and returns it. Progress listeners receive a threshold fraction of
 * 0.05, 0.1 or 0.2, which is passed to the progress setup.
 */
using System.Threading;

namespace Velletra.Base.ProcessSys
{
    public class FakeProcessFeedback : IProcessFeedback
    {
        public ProgressStatus Progress { get; } = new();
        public MessagesReport Messages { get; } = new();
        public CancellationToken CancelToken { get; } = CancellationToken.None;
    }

    public static class ProcessFeedbackFactory
    {
        public static IProcessFeedback DebugOutputPer5(string msgprefix)
        {
            var pf = new FakeProcessFeedback();
            MessagesToDebugOutput.Setup(pf.Messages, msgprefix);
            ProgressToDebugOutput.Setup(pf.Progress, "progress", msgprefix, 0.05f);
            return pf;
        }

        public static IProcessFeedback DebugOutputPer10(string msgprefix)
        {
            var pf = new FakeProcessFeedback();
            MessagesToDebugOutput.Setup(pf.Messages, msgprefix);
            ProgressToDebugOutput.Setup(pf.Progress, "progress", msgprefix, percentThreshold: 0.1f);
            return pf;
        }

        public static IProcessFeedback DelegatePer5(System.Action<ProgressSnapshot> progress)
            => DelegatePerProg(progress, 0.05f);
        public static IProcessFeedback DelegatePer10(System.Action<ProgressSnapshot> progress)
            => DelegatePerProg(progress, 0.1f);
        public static IProcessFeedback DelegatePer20(System.Action<ProgressSnapshot> progress)
            => DelegatePerProg(progress, 0.2f);

        /// <summary>
        /// The callback runs once straight away with the current snapshot, and then on each change
        /// of the snapshot setting. When the progress raises TaskFinishedEvent, both handlers are
        /// removed, so later snapshot changes no longer reach the callback.
        /// </summary>
        public static IProcessFeedback DelegatePerProg(System.Action<ProgressSnapshot> progress, float perc)
        {
            IProcessFeedback pf = new FakeProcessFeedback();

            var pss = pf.Progress.ProgressSnapshotSetting(perc);
            Velletra.Base.Settings.SettingChangeEvent<ProgressSnapshot> pssChange = (ProgressSnapshot newvalue, ProgressSnapshot oldvalue) =>
            {
                progress(newvalue);
            };

            progress(pss.Value);
            // It is declared as null first so that the lambda can refer to itself and remove its
            // own subscription.
            System.EventHandler pvComplete = null;
            pvComplete = (object sender, System.EventArgs args) =>
            {
                pss.ChangedEvent -= pssChange;
                pf.Progress.TaskFinishedEvent -= pvComplete;
            };
            pss.ChangedEvent += pssChange;
            pf.Progress.TaskFinishedEvent += pvComplete;
            return pf;
        }
    }
}
