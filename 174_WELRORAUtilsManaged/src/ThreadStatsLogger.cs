/*
 * Samples the .NET thread pool every five seconds and writes to Trace only when something notable
 * changes. The constructor starts an auto-reset System.Timers.Timer, logs the startup minimum,
 * maximum and available counts, and sets recovery thresholds at three quarters of the pool
 * minimums. Each tick computes used threads as maximum minus available, logs new peaks above the
 * minimum and drops below the recovery level, and sets or clears low-availability warnings with
 * hysteresis. Dispose stops and releases the timer.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace WELRORA.UtilsManaged
{
    public sealed class ThreadStatsLogger : IDisposable
    {
        /// <summary>
        /// A warning is raised when fewer than 10 threads of a kind remain available. It is cleared
        /// only once more than 20 (10 + 10) are available, so a count hovering around 10 does not
        /// log on every tick.
        /// </summary>
        private const int DEPLETION_WARN_LEVEL = 10;
        private const int HYSTERESIS_LEVEL = 10;
        private const double SAMPLE_RATE_MILLISECONDS = 5000;

        /// <summary>
        /// These are static, so peaks are shared by all instances in the process, while the warned
        /// flags belong to each instance.
        /// </summary>
        private static int _previouslyActiveWorkerThreadsMax = 0; 
        private static int _previouslyActiveIoThreadsMax = 0;

        private bool _workerThreadWarned = false;
        private bool _ioThreadWarned = false;

        private int _maxWorkerThreadLevel;
        private int _maxIoThreadLevel;
        private int _minWorkerThreadLevel;
        private int _minIoThreadLevel;
        private readonly int _minWorkerThreadLevelRecovery;
        private readonly int _minIoThreadLevelRecovery;
        private Timer _timer;

        public ThreadStatsLogger() {
            _timer = new Timer
                        {
                            AutoReset = true,
                            Interval = SAMPLE_RATE_MILLISECONDS
                        };
            _timer.Elapsed += TimerElasped;
            // The timer starts before the levels below are read, but the first Elapsed event fires
            // only after one full interval.
            _timer.Start();

            ThreadPool.GetMinThreads(out _minWorkerThreadLevel, out _minIoThreadLevel);
            ThreadPool.GetMaxThreads(out _maxWorkerThreadLevel, out _maxIoThreadLevel);
            int availableWorkerThreads;
            int availableIoThreads;
            ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableIoThreads);
            StringBuilder dbgMess = new StringBuilder();
            dbgMess.AppendLine("Thread statistics at startup");
            dbgMess.AppendLine(string.Format("minimum   : {0} worker threads, {1} io threads", _minWorkerThreadLevel, _minIoThreadLevel));
            dbgMess.AppendLine(string.Format("maximum   : {0} worker threads, {1} io threads", _maxWorkerThreadLevel, _maxIoThreadLevel));
            dbgMess.AppendLine(string.Format("available : {0} worker threads, {1} io threads", availableWorkerThreads, availableIoThreads));
            Trace.WriteLine(dbgMess.ToString());

            // Integer division: a minimum of 8 gives 6, and a minimum of 1 gives 0. For a minimum
            // of 0, 0*3/4 equals the minimum, so the threshold becomes -1.
            _minWorkerThreadLevelRecovery = _minWorkerThreadLevel*3/4;
            if (_minWorkerThreadLevelRecovery == _minWorkerThreadLevel) {
                _minWorkerThreadLevelRecovery = _minWorkerThreadLevel-1;
            }

            _minIoThreadLevelRecovery = _minIoThreadLevel*3/4;
            if (_minIoThreadLevelRecovery == _minIoThreadLevel) {
                _minIoThreadLevelRecovery = _minIoThreadLevel-1;
            }
        }

        private void TimerElasped(object sender, ElapsedEventArgs e) {
            bool writeToTrace = false;
            // The limits are re-read on each tick because they can change at run time, so the
            // logged values follow the current pool settings.
            ThreadPool.GetMinThreads(out _minWorkerThreadLevel, out _minIoThreadLevel);
            ThreadPool.GetMaxThreads(out _maxWorkerThreadLevel, out _maxIoThreadLevel);
            int availableWorkerThreads;
            int availableIoThreads;
            ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableIoThreads);
            // Example: a maximum of 1023 and 1000 available gives 23 used.
            int usedWorkerThreads = _maxWorkerThreadLevel - availableWorkerThreads;
            int usedIoThreads = _maxIoThreadLevel - availableIoThreads;
            StringBuilder dbgMess = new StringBuilder();
            dbgMess.AppendLine("Thread statistics");
            // normal warnings
            if (_minWorkerThreadLevel < usedWorkerThreads && _previouslyActiveWorkerThreadsMax < usedWorkerThreads) {
                _previouslyActiveWorkerThreadsMax = usedWorkerThreads;
                dbgMess.AppendLine(string.Format("{0} active worker threads, new max", usedWorkerThreads));
                writeToTrace = true;
            }
            // Falling below the recovery level resets the peak to current usage, so a later climb
            // above the minimum is logged again. With a minimum of 8 (recovery level 6), usage of
            // 5 logs on every tick while it stays below 6.
            if (usedWorkerThreads < _minWorkerThreadLevelRecovery) {
                _previouslyActiveWorkerThreadsMax = usedWorkerThreads;
                dbgMess.AppendLine(string.Format("{0} active worker threads", usedWorkerThreads));
                writeToTrace = true;
            }

            if (_minIoThreadLevel < usedIoThreads && _previouslyActiveIoThreadsMax < usedIoThreads) {
                _previouslyActiveIoThreadsMax = usedIoThreads;
                dbgMess.AppendLine(string.Format("{0} active io threads, new max", usedIoThreads));
                writeToTrace = true;
            }
            if (usedIoThreads < _minIoThreadLevelRecovery) {
                _previouslyActiveIoThreadsMax = usedIoThreads;
                dbgMess.AppendLine(string.Format("{0} active io threads", usedIoThreads));
                writeToTrace = true;
            }

            // very low thread warning
            if (availableWorkerThreads < DEPLETION_WARN_LEVEL && !_workerThreadWarned) {
                dbgMess.AppendLine(string.Format("{0} available worker threads", availableWorkerThreads));
                _workerThreadWarned = true;
                writeToTrace = true;
            }
            if (availableWorkerThreads > DEPLETION_WARN_LEVEL + HYSTERESIS_LEVEL && _workerThreadWarned) {
                dbgMess.AppendLine(string.Format("{0} available worker threads", availableWorkerThreads));
                _workerThreadWarned = false;
                writeToTrace = true;
            }

            if (availableIoThreads < DEPLETION_WARN_LEVEL && !_ioThreadWarned) {
                dbgMess.AppendLine(string.Format("{0} available io threads", availableIoThreads));
                _ioThreadWarned = true;
                writeToTrace = true;
            }
            if (availableIoThreads > DEPLETION_WARN_LEVEL + HYSTERESIS_LEVEL && _ioThreadWarned) {
                dbgMess.AppendLine(string.Format("{0} available io threads", availableIoThreads));
                _ioThreadWarned = false;
                writeToTrace = true;
            }

            // The header line alone is never written; at least one message must have been added.
            if (writeToTrace) {
                Trace.WriteLine(dbgMess.ToString());
            }
        }

        public void Dispose() {
            // Dispose can be called repeatedly; after the first call the field is null and later
            // calls return at once.
            if (_timer == null) {
                return;
            }
            _timer.Close();
            _timer.Dispose();
            _timer = null;
        }
    }
}
