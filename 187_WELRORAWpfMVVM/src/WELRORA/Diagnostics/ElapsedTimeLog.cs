using System;
using System.Diagnostics;
using WELRORA.UtilsManaged;

namespace WELRORA.Diagnostics
{
    /// <summary>
    /// Measures the time from construction to Dispose and writes it to the log under a name.
    /// </summary>
    public sealed class ElapsedTimeLog : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public ElapsedTimeLog(string name)
        {
            _name = name;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            Trace.WriteLine(Utils.Timestamp + " '" + _name + "' took " + _stopwatch.ElapsedMilliseconds + " ms");
        }
    }
}
