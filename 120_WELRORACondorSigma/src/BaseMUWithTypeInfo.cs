using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A measurement unit as far as it is known before its type is: it sends commands through the
    /// tester's data sender, waits for their answers and asks the unit for its type. The tester
    /// creates one of these for a newly attached unit, retrieves the type and then creates the
    /// unit of that type (MU, MUBootloader), which takes over the data sender through Copy.
    /// </summary>
    public class BaseMUWithTypeInfo : SimpleINotifyPropertyChangedImplementation, IMuCommandParser, IDisposable
    {
        public static TraceSwitch tsMuCommunication = new TraceSwitch("logMuCommunication", "");

        protected IDataSender dataSender;

        /// <summary>
        /// Set by Dispose; every synchronous command also waits on it so that it ends at once.
        /// </summary>
        protected readonly ManualResetEvent eventDisposing = new ManualResetEvent(false);

        private readonly ManualResetEvent waitReadyType = new ManualResetEvent(false);

        private readonly object syncObjectSendCommandSync = new object();

        /// <summary>
        /// A lock object that shows up by name in a dump.
        /// </summary>
        protected class LockClass { }

        public BaseMUWithTypeInfo()
        {
        }

        public BaseMUWithTypeInfo(IDataSender dataSender)
        {
            this.dataSender = dataSender;
        }

        /// <summary>
        /// Full name of the class the unit says it is, e.g.
        /// "WELRORA.CondorSigmaMeasurementUnits.MU"; null until the unit has answered.
        /// </summary>
        public string MuType { get; private set; }

        #region Settings shared by every unit object

        // One measurement unit is attached at a time and it is re-created when it reboots (e.g.
        // into its boot loader), so these values are kept for all the unit objects of the run.
        private static bool factoryMode;
        private static bool useBootLoader;
        private static string lastLocationMuFirmwareImage;

        /// <summary>
        /// Set in the factory: data of changed sensors is not restored from the cache and the boot
        /// loader does not update the firmware by itself.
        /// </summary>
        public bool FactoryMode
        {
            get { return factoryMode; }
            set { factoryMode = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The firmware is loaded by hand through the boot loader; no automatic update.
        /// </summary>
        public bool UseBootLoader
        {
            get { return useBootLoader; }
            set { useBootLoader = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The firmware image (Intel hex) the boot loader programs the unit with.
        /// </summary>
        public string LastLocationMuFirmwareImage
        {
            get { return lastLocationMuFirmwareImage; }
            set { lastLocationMuFirmwareImage = value; OnPropertyChanged(); }
        }

        #endregion

        #region IMuCommandParser

        public event EventHandler AppearanceHasChanged;

        protected void OnAppearanceHasChanged()
        {
            AppearanceHasChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the type event and returns the index just past it. Any other event is not known
        /// at this level: it is logged and the rest of the buffer is skipped.
        /// </summary>
        public virtual int ParseMUEvent(byte minorCommand, byte[] data, int i)
        {
            if (minorCommand == (byte)eventGroupMU.Type)
            {
                string muType = TesterBitConverter.ToString(data, ref i);
                LogReceive(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), muType));
                MuType = muType;
                waitReadyType.Set();
                return i;
            }

            Trace.WriteLine(string.Format("{0}.{1}(0x{2:X2}): not a known event", GetType().Name, Utils45.GetNameOfCallingFunction(), minorCommand));
            Trace.WriteLine(Utils.byteArray2a(data));
            return data.Length;
        }

        public virtual UIElement GetUserControlManualControl(IUserRightsEvaluator userRightsEvaluator, ISensorController sensorController,
            IMachineParametersResourceDir machineParametersResourceDir, IMoveZWithTDDetection moveZWithTDDetection)
        {
            return null;
        }

        public virtual UIElement GetUIElementStatus(IUserRightsEvaluator userRightsEvaluator, IVirtualAxesProvider virtualAxisProvider)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Asks the unit for its type and waits for the answer (<see cref="MuType"/>).
        /// </summary>
        public void SendCommandMURetrieveTypeSync()
        {
            SendCommandSync(() =>
            {
                LogSend(Utils45.GetNameOfCallingFunction());
                SendData(new List<byte> { (byte)commandGroups.MU, (byte)commandGroupMU.RetrieveType });
            },
            Utils45.GetNameOfCallingFunction(), waitReadyType, "waitReadyType", 3, tsMuCommunication.TraceVerbose, 2);
        }

        /// <summary>
        /// Takes over the data sender and the type of the unit that found out what is attached,
        /// after which this object is complete.
        /// </summary>
        public void Copy(IMuCommandParser muCandidate)
        {
            if (muCandidate is BaseMUWithTypeInfo other)
            {
                dataSender = other.dataSender;
                MuType = other.MuType;
            }

            ThingsToDoWhenObjectIsCompletelyConstructed();
        }

        /// <summary>
        /// Runs once the object can talk to the unit; derived classes create their wait handles
        /// and stores here.
        /// </summary>
        protected virtual void ThingsToDoWhenObjectIsCompletelyConstructed()
        {
        }

        protected void SendData(List<byte> bytes)
        {
            dataSender.WriteFile(bytes.ToArray());
        }

        /// <summary>
        /// Runs action (which sends a command) and waits until evt is set by the answer. The wait
        /// lasts defaultDelayInMilliSeconds, which every caller gives in seconds; on a timeout the
        /// command is sent again, up to maxTries times in all. The last timeout throws an
        /// ApplicationTimeoutException, or with throwOnError false is only logged. Dispose ends the
        /// wait with a DisposingException.
        /// </summary>
        protected void SendCommandSync(Action action, string function, EventWaitHandle evt, string evtName,
            double defaultDelayInMilliSeconds, bool traceVerbose, int maxTries = 1, bool throwOnError = true)
        {
            lock (syncObjectSendCommandSync)
            {
                for (int attempt = 1; ; attempt++)
                {
                    // Reset before sending, so an earlier answer cannot count for this command.
                    evt.Reset();
                    action();

                    int index = WaitHandle.WaitAny(new WaitHandle[] { evt, eventDisposing }, TimeSpan.FromSeconds(defaultDelayInMilliSeconds));
                    if (index == 0)
                    {
                        if (traceVerbose)
                        {
                            Trace.WriteLine(string.Format("{0}: {1} received", function, evtName));
                        }
                        return;
                    }

                    if (index == 1)
                    {
                        throw new DisposingException(string.Format("Disposed when executing {0}", function));
                    }

                    if (attempt < maxTries)
                    {
                        Utils.ReportProgress(string.Format("Retry attempt no {0} for '{1}'", attempt, function));
                        continue;
                    }

                    var ex = new ApplicationTimeoutException(string.Format(CultureInfo.InvariantCulture,
                        "Timeout in {0} waiting for {1}, after {2:F1} [s]", function, evtName, defaultDelayInMilliSeconds));
                    if (throwOnError)
                    {
                        throw ex;
                    }

                    Utils.HandleExpectedException(ex);
                    return;
                }
            }
        }

        protected void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > MU." + msg);
        }

        protected void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < MU." + msg);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Wakes every command still waiting for an answer.
            eventDisposing.Set();
        }

        #endregion
    }
}
