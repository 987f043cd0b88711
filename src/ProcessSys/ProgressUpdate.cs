/*
 * Holds a progress message together with a numeric progress value, both set at construction.
 */
#region

using Velletra.Base.Settings;

#endregion

namespace Velletra.Base.ProcessSys
{
    public class ProgressUpdate
    {
        public string message;
        public float progress;

        public ProgressUpdate(string msg, float prog)
        {
            message = msg;
            progress = prog;
        }
    }
}
