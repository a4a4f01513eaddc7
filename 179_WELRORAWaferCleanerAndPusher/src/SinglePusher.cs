/*
 * Tracks one pusher assembly's up and down sensor states as change-notifying properties and blocks
 * the calling thread until a requested end position is sensed. WaitArrival fixes a deadline once,
 * then hands off to one of two polling loops, one per direction. Each loop checks its sensor every
 * half second and reports the time left. On timeout, the matching bypass setting decides whether
 * the wait ends with a reported error or a thrown WaferPusherException. CheckBothSensors is called
 * before a move so that a contradictory sensor pair stops it early.
 */
using System;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferCleanerAndPusher.Properties;

namespace WELRORA.WaferCleanerAndPusher
{
    public class SinglePusher : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Label used in every message; for example "12 inch" gives "12 inch pusher down".
        /// </summary>
        string _assemblyName;
        bool _pusherDown;
        bool _pusherUp;

        public string AssemblyName { get { return _assemblyName; } internal set { if (_assemblyName != value) { _assemblyName = value; OnPropertyChanged("AssemblyName"); } } }

        /// <summary>
        /// The setters raise PropertyChanged only when the value actually changes, so repeated
        /// identical sensor values cause no notifications.
        /// </summary>
        public bool PusherDown { get { return _pusherDown; } internal set { if (_pusherDown != value) { _pusherDown = value; OnPropertyChanged("PusherDown"); } } }
        public bool PusherUp { get { return _pusherUp; } internal set { if (_pusherUp != value) { _pusherUp = value; OnPropertyChanged("PusherUp"); } } }

        public SinglePusher(string assemblyName)
        {
            AssemblyName = assemblyName;
        }

        /// <summary>
        /// Both flags true cannot be a real position, so this throws rather than letting a move
        /// start from an unknown state.
        /// </summary>
        internal void CheckBothSensors()
        {
            if (PusherUp && PusherDown)
                throw new WaferPusherException(String.Format("Up and down sensors for {0} pusher are both set!", AssemblyName), ApplicationErrorsWaferPusher.UpAndDownSensorsPusherAreBothSet);
        }

        internal void WaitArrival(bool goDown, double maxWaitTime)
        {
            // For example, maxWaitTime 10 gives a deadline 10 s from now. It is computed once, so
            // progress reporting and sleeping use up the same budget.
            var maxDuration = TimeSpan.FromSeconds(maxWaitTime);
            DateTime maxTime = DateTime.Now + maxDuration;

            if (goDown) // Wait for pusher to go down
                WaitArrivalState1(maxDuration, maxTime, String.Format("{0} pusher down", AssemblyName));
            else        // Wait for pusher to return
                WaitArrivalState2(maxDuration, maxTime, String.Format("{0} pusher up", AssemblyName));
        }

        private void WaitArrivalState1(TimeSpan waitTime, DateTime maxTime, string nameEndState)
        {
            // If the pusher is already down, the loop is skipped and only the arrival message is
            // reported.
            while (!PusherDown)
            {
                var timeLeft = maxTime - DateTime.Now;
                if (timeLeft < TimeSpan.FromSeconds(0))
                {
                    // With the bypass set, the timeout is reported but the method returns as if
                    // the pusher had arrived, so the caller carries on.
                    if (Settings.Default.ByPassPusherDown)
                    {
                        Utils.ReportError(new WaferPusherException(String.Format("Bypassed {0} detection", nameEndState), ApplicationErrorsWaferPusher.TimeoutWaitingForWaferPusherDown));
                        return;
                    }
                    else throw new WaferPusherException(String.Format("Timeout while waiting {0} [s] for {1} detection", waitTime.TotalSeconds, nameEndState), ApplicationErrorsWaferPusher.TimeoutWaitingForWaferPusherDown);
                }
                else
                    Utils.ReportProgress(String.Format("Waiting max {0,4:F1} [s] for {1}", timeLeft.TotalSeconds, nameEndState));

                // Polls every 0.5 s, so a 10 s wait gives about 20 progress reports such as
                // "Waiting max  9.5 [s] for 12 inch pusher down", where {0,4:F1} pads to four
                // characters.
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
            }
            Utils.ReportProgress(nameEndState);
        }
        /// <summary>
        /// Same loop as WaitArrivalState1, but for the up sensor, using the up bypass setting and
        /// the up timeout error code.
        /// </summary>
        private void WaitArrivalState2(TimeSpan waitTime, DateTime maxTime, string nameEndState)
        {
            while (!PusherUp)
            {
                var timeLeft = maxTime - DateTime.Now;
                if (timeLeft < TimeSpan.FromSeconds(0))
                {
                    if (Settings.Default.ByPassPusherUp)
                    {
                        Utils.ReportError(new WaferPusherException(String.Format("Bypassed {0} detection", nameEndState), ApplicationErrorsWaferPusher.TimeoutWaitingForWaferPusherUp));
                        return;
                    }
                    else throw new WaferPusherException(String.Format("Timeout while waiting {0} [s] for {1} detection", waitTime.TotalSeconds, nameEndState), ApplicationErrorsWaferPusher.TimeoutWaitingForWaferPusherUp);
                }
                else
                    Utils.ReportProgress(String.Format("Waiting max {0,4:F1} [s] for {1}", timeLeft.TotalSeconds, nameEndState));

                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
            }
            Utils.ReportProgress(nameEndState);
        }
    }
}
