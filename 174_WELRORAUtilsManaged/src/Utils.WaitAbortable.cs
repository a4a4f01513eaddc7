using System;
using System.Diagnostics;
using System.Threading;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Waits the time (logging what is waited for); the wait ends early, without an exception,
        /// as soon as abortRequested returns true (checked every 50 ms).
        /// </summary>
        public static void Wait(string reason, TimeSpan time, Func<bool> abortRequested)
        {
            Trace.WriteLine(Timestamp + " Wait " + time.TotalSeconds + " [s]: " + reason);
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < time && !abortRequested())
            {
                var left = time - watch.Elapsed;
                Thread.Sleep(left < TimeSpan.FromMilliseconds(50) ? (left > TimeSpan.Zero ? left : TimeSpan.Zero) : TimeSpan.FromMilliseconds(50));
            }
        }
    }
}
