using System;
using System.Globalization;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

// ReSharper disable once CheckNamespace
namespace WELRORA.WaferPusher
{
    /// <summary>
    /// Holds the up/down sensor state of one pusher. WaferPusher sets these values from its
    /// input-change handlers; nothing here reads hardware.
    /// </summary>
    public class SinglePusher : SimpleINotifyPropertyChangedImplementation
    {
        #region Private fields

        private string _assemblyName;

        #endregion

        #region Public properties

        public string AssemblyName
        {
            get { return _assemblyName; }
            set
            {
                if (_assemblyName != value)
                {
                    _assemblyName = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _pusherDown;

        /// <summary>
        /// Represent the sensor value
        /// </summary>
        public bool PusherDown
        {
            get { return _pusherDown; }
            set
            {
                if (_pusherDown != value)
                {
                    _pusherDown = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _pusherUp;

        /// <summary>
        /// Represent the sensor value
        /// </summary>
        public bool PusherUp
        {
            get { return _pusherUp; }
            set
            {
                if (_pusherUp != value)
                {
                    _pusherUp = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        /// <param name="assemblyName">'12"' or '08"'</param>
        public SinglePusher(string assemblyName)
        {
            AssemblyName = assemblyName;
        }

        /// <summary>
        /// Both sensors on at once is not a real position. Callers check this before writing the
        /// output, so the cylinder is not driven on such a reading.
        /// </summary>
        internal void CheckBothSensors()
        {
            if (PusherUp && PusherDown)
            {
                throw new WaferPusherException(
                    "Up and down sensors for " + AssemblyName + " pusher are both set!",
                    ApplicationErrorsWaferPusher.UpAndDownSensorsPusherAreBothSet
                );
            }
        }

        #region Wait for arrival

        /// <summary>
        /// Wait for the sensor corresponding to the direction being triggered
        /// </summary>
        /// <param name="goDown">True if the sensor is propernly the down sensor, false otherwise. Note that in the <see cref="WaferPusher"/> implementation the same IDigitalSensor are reused btw Up and Down sensors in case of single pusher</param>
        /// <param name="maxWaitTime">Maximum waiting time in seconds</param>
        internal void WaitArrival(bool goDown, double maxWaitTime)
        {
            var waitTime = TimeSpan.FromSeconds(maxWaitTime);
            // The deadline is fixed once from the wall clock. With maxWaitTime 10 it lies ten
            // seconds after the call.
            var maxTime = DateTime.Now + waitTime;

            if (goDown)
            {
                WaitArrivalState1(waitTime, maxTime, AssemblyName + " pusher down");
            }
            else // move up
            {
                WaitArrivalState2(waitTime, maxTime, AssemblyName + " pusher up");
            }
        }

        /// <summary>
        /// Wait until PusherDown is true with a limited waiting time
        /// </summary>
        private void WaitArrivalState1(TimeSpan waitTime, DateTime maxTime, string nameEndState)
        {
            // If the down sensor is already set, this returns at once. Otherwise it polls every
            // 0.5 s, so both detection and the timeout can lag by up to half a second.
            while (!PusherDown)
            {
                var remainWaitTime = maxTime - DateTime.Now;
                if (remainWaitTime < TimeSpan.FromSeconds(0))
                {
                    throw new WaferPusherException(
                        string.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0} [s] for {1} detection",
                                      waitTime.TotalSeconds, nameEndState),
                        ApplicationErrorsWaferPusher.TimeoutWaitingForWaferPusherDown
                    );
                }
                // The remaining time is shown right-aligned in four characters with one decimal,
                // e.g. " 9.5".
                Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Waiting max {0,4:F1} [s] for {1}",
                                                   remainWaitTime.TotalSeconds, nameEndState));
                // This blocks the calling thread, so it must not be reached from the UI thread.
                Thread.Sleep(TimeSpan.FromSeconds(.5));
            }

            Utils.ReportProgress(nameEndState);
        }

        /// <summary>
        /// Wait until PusherUp is true with a limited waiting time
        /// </summary>
        private void WaitArrivalState2(TimeSpan waitTime, DateTime maxTime, string nameEndState)
        {
            // This mirrors WaitArrivalState1 for the up sensor. Its distinct error code lets
            // callers tell which direction timed out.
            while (!PusherUp)
            {
                var remainWaitTime = maxTime - DateTime.Now;
                if (remainWaitTime < TimeSpan.FromSeconds(0))
                {
                    throw new WaferPusherException(
                        string.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0} [s] for {1} detection",
                                      waitTime.TotalSeconds, nameEndState),
                        ApplicationErrorsWaferPusher.TimeoutWaitingForWaferPusherUp
                    );
                }
                Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Waiting max {0,4:F1} [s] for {1}",
                                                   remainWaitTime.TotalSeconds, nameEndState));
                Thread.Sleep(TimeSpan.FromSeconds(.5));
            }

            Utils.ReportProgress(nameEndState);
        }

        #endregion

    }
}
