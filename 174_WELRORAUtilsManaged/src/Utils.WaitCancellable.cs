using System;
using System.Diagnostics;
using System.Threading;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Waits the time (logging what is waited for); a cancelled token ends the wait early with
        /// OperationCanceledException.
        /// </summary>
        public static void Wait(string reason, TimeSpan time, CancellationToken cancellationToken)
        {
            Trace.WriteLine(Timestamp + " Wait " + time.TotalSeconds + " [s]: " + reason);
            if (cancellationToken.WaitHandle.WaitOne(time))
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
