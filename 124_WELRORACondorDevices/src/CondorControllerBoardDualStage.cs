/*
 * Drives a two-axis stepper controller board on a Condor bus. Axis positions, speeds, work areas
 * and enable, ramp and boost flags become STEP_* command bytes with big-endian payloads, and the
 * replies to STEP_GET, STEP_STAT and STEP_OPTO are written back into the AxisParameters objects.
 * The board runs in one of two modes. In absolute positioning, joystick mode is off and a move is
 * velocity plus destination plus GO, followed by polling until the board reports STEP_CMD_IDLE or
 * a timeout passes. In joystick-controlled mode, STEP_JMOD is on and speeds are streamed with
 * STEP_JDAT. One lock object serializes each command sequence, and an abort flag is raised before
 * that lock is requested so that a polling loop already holding it can notice and leave.
 * Initialize has to run first: it binds the axes, sends their work areas, reads status and
 * switches into absolute mode.
 */
#pragma warning restore 1587
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.CondorCommunicationShared;
using WELRORA.CondorCommunication;
using WELRORA.Lib;
using WELRORA.UtilsManaged;
#pragma warning restore 1587

namespace WELRORA.CondorDevices
{
    [Serializable]
    public sealed class CondorControllerBoardDualStage : CondorControllerBoard, INotifyPropertyChanged, IDualStage
    {
        /// <summary>
        /// Largest unsigned work-area bound. Homing opens the work area to 0..this value so the
        /// search for the home sensor is not limited by the configured area, which is restored
        /// afterwards.
        /// </summary>
        private const uint maxWorkAreaInSteps = 0xFFFFFFFF;
        /// <summary>
        /// Pause between status polls in the homing loop, the absolute-positioning wait and
        /// InitStopWait, so each loop checks the board about once per second.
        /// </summary>
        private const int waitTime = 1000; // [ms]

        /// <summary>
        /// Empty nested type whose only instance serves as the lock object.
        /// </summary>
        internal class LockClass
        {
        }

        /// <summary>
        /// Serializes command sequences to the board. Monitor locks are reentrant, so nested calls
        /// on the same thread can take it again, for example SetAbsPosition to the
        /// MoveModeAbsolutePositioning setter to PrepareMoveModeAbsolutePositioning.
        /// </summary>
        private readonly object syncObject = new LockClass();

        /// <summary>
        /// Abort flag polled by the homing loop and by SetAbsPositionWaitTillReady. Abort, Dispose,
        /// Initialize, HomeSingleAxis and PrepareMoveModeJoystickControlled set it before taking
        /// the lock, and the wait loops clear it when they start.
        /// </summary>
        private bool _abortRequest;
        /// <summary>
        /// Plain wrapper around the field; the setter writes only on change and raises no
        /// notification.
        /// </summary>
        private bool abortRequest
        {
            get
            {
                return _abortRequest;
            }
            set
            {
                if (_abortRequest != value)
                {
                    _abortRequest = value;
                }
            }
        }

        /// <summary>
        /// Firmware threshold compared with Version100. Below it, HomeAllAxes sends an extra
        /// STEP_CMD_INIT and SetRampAndBoost sends STEP_RABO twice.
        /// </summary>
        public override int MinimumVersion100 { get { return 125; } }

        /// <summary>
        /// Raises the abort flag before waiting for the lock, so a polling loop that holds it can
        /// exit; then the stop commands are sent under the lock. The lockTaken pattern releases the
        /// monitor only if Enter succeeded.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                abortRequest = true;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncObject, ref lockTaken);
                    StopMoving();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(syncObject);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Used to keep idle joystick frames out of the log. A STEP_JDAT payload whose bytes 1 and
        /// 2, the two axis speed values built by MoveConstantVelocity, are both 127 (the no-motion
        /// value) returns false; every other command returns true. A JDAT payload must therefore
        /// have at least three bytes.
        /// </summary>
        public static bool CommandMayBeLogged(byte b, byte[] data)
        {
            CommandsStep cmd = (CommandsStep)b;
            switch (cmd)
            {
                case CommandsStep.STEP_JDAT:
                    if (data[1] == 127 && data[2] == 127)
                        return false;
                    else
                        return true;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Builds a readable log line such as "&lt;node&gt;, STEP_CMND, STEP_CMD_GO" for command 18
        /// with data {13}. For STEP_CMND and STEP_XTRA the first data byte is shown as its enum
        /// name, so data must not be empty. Other commands append the raw bytes only when
        /// AppendData accepts them.
        /// </summary>
        public static string Command2a(EnDefaultNodeAddresses nodeAddress, byte command, byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(nodeAddress.ToString());
            CommandsStep cmd = (CommandsStep)command;
            sb.Append(", ");
            sb.Append(cmd.ToString());

            switch (cmd)
            {
                case CommandsStep.STEP_CMND:
                    Cmnd_Commands cmdcmd = (Cmnd_Commands)data[0];
                    sb.Append(", ");
                    sb.Append(cmdcmd.ToString());
                    break;

                case CommandsStep.STEP_XTRA:
                    Xtra_Parameters xtra = (Xtra_Parameters)data[0];
                    sb.Append(", ");
                    sb.Append(xtra.ToString());
                    break;

                default:
                    if (AppendData(data))
                    {
                        sb.Append(", ");
                        sb.Append(Utils.byteArray2a(data));
                    }
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sub-commands carried as the single payload byte of STEP_CMND. The same enum decodes byte
        /// 2 of the STEP_STAT reply, where STEP_CMD_IDLE (128) means the board is ready. Names
        /// ending in 0 or 1 address axis 0 or axis 1.
        /// </summary>
        public enum Cmnd_Commands
        {
            STEP_CMD_BOOT = 0,
            STEP_CMD_INIT = 1,
            STEP_CMD_GO0P = 2,
            STEP_CMD_GO0N = 3,
            STEP_CMD_GO1P = 4,
            STEP_CMD_GO1N = 5,
            STEP_CMD_HOM0 = 6,
            STEP_CMD_HOM1 = 7,
            STEP_CMD_STP0 = 8,
            STEP_CMD_STP1 = 9,
            STEP_CMD_STOP = 10,
            STEP_CMD_HOME = 11,
            STEP_CMD_END = 12,
            STEP_CMD_GO = 13,
            STEP_CMD_BUSY = 100,
            STEP_CMD_SET0 = 106,
            STEP_CMD_SET1 = 107,
            STEP_CMD_BST0 = 108,
            STEP_CMD_BST1 = 109,
            STEP_CMD_BSTS = 110,
            STEP_CMD_BSTH = 111,
            STEP_CMD_BSTE = 112,
            STEP_CMD_BSTG = 113,
            STEP_CMD_IDLE = 128,
            STEP_CMD_REF = 250,
        }

        /// <summary>
        /// Single payload byte of STEP_XTRA. EnableAxis picks ENA0/ENA1 or DIS0/DIS1 by axis
        /// number, and HomeSingleAxis sends NUL0 or NUL1 once homing of that axis has finished.
        /// </summary>
        public enum Xtra_Parameters
        {
            STEP_XTA_DIS1 = 0,  // disable axis 1
            STEP_XTA_ENA1 = 1,
            STEP_XTA_NUL0 = 2,
            STEP_XTA_NUL1 = 3,
            STEP_XTA_DIS0 = 4,  // disable axis 0
            STEP_XTA_ENA0 = 5
        }

        /// <summary>
        /// Command codes sent as the first byte of every frame; the byte values must match the
        /// board firmware.
        /// </summary>
        public enum CommandsStep : byte
        {
            // from Arm:
            STEP_GET = 5,   // Get Position
            STEP_STAT = 6,   // Get Travelling State
            STEP_TIMR = 7,   // Set Timer Divider
            STEP_DES0 = 8,   // Set Destination 0
            STEP_DES1 = 9,   // Set Destination 1
            STEP_DEST = 16,   // Set Destination
            STEP_RABO = 17,   // Set Ramp on/off
            STEP_CMND = 18,   // Send Cmnd
            STEP_NVLO = 22,
            STEP_NVL0 = 23,   // Set NVL Velocity Ax0
            STEP_NVL1 = 24,   // Set NVL Velocity Ax1
            STEP_XTRA = 37,   // Set Xtra parameter
            STEP_WRK0 = 48,   // Set working area 0
            STEP_WRK1 = 49,   // Set working area 1
            STEP_PWOK = 53,
            STEP_JMOD = 64,   // Set Joy nvl mo
            STEP_JDAT = 65,   // Set Joy nvl Data
            STEP_JSWP = 66,   // set Joy swap
            STEP_JPRM = 67,   // set Joy Parameters

            STEP_SCNT = 71,   // Wake Up Counter
            STEP_OPTO = 72,   // get Optoswitch states

            // common commands
            CTRL_TYPE = 224,
            CTRL_VERS = 225,
            CTRL_DATE = 226,
            CTRL_ADDR = 227,
        }

        /// <summary>
        /// Raises PropertyChanged for data-bound views such as the one returned by
        /// GetUserControlDualStage.
        /// </summary>
        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #pragma warning disable 1591
        public event PropertyChangedEventHandler PropertyChanged;
        #pragma warning restore 1591

        /// <summary>
        /// Axis configuration, deserialized as linear or rotational parameters. The array index is
        /// the axis number. Entries may be null, and the code reads at most indexes 0 and 1.
        /// </summary>
        [XmlArrayItem(typeof(AxisParametersLinear))]
        [XmlArrayItem(typeof(AxisParametersRotational))]
        public AxisParameters[] Axes;

        /// <summary>
        /// Starts false, so the first assignment of true in Initialize actually runs the mode
        /// switch.
        /// </summary>
        private bool _moveModeAbsolutePositioning = false;
        /// <summary>
        /// Changing the mode raises the notification first, then sends the mode-switch sequence
        /// under the lock. Assigning the current value does nothing, which keeps the repeated
        /// assignments in SetAbsPosition cheap.
        /// </summary>
        [XmlIgnore()]
        public bool MoveModeAbsolutePositioning
        {
            get
            {
                return _moveModeAbsolutePositioning;
            }
            set
            {
                if (_moveModeAbsolutePositioning != value)
                {
                    _moveModeAbsolutePositioning = value;
                    OnPropertyChanged("MoveModeAbsolutePositioning");
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(syncObject, ref lockTaken);

                        if (_moveModeAbsolutePositioning)
                        {
                            PrepareMoveModeAbsolutePositioning();
                        }
                        else
                        {
                            PrepareMoveModeJoystickControlled();
                        }
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(syncObject);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the result of the last complete STEP_STAT reply. The local variables named ready
        /// in HomeSingleAxis and the wait loops shadow it.
        /// </summary>
        bool ready = false;
        [XmlIgnore()]
        public bool Ready
        {
            [DebuggerStepThrough]
            get
            {
                return ready;
            }
            set
            {
                if (ready != value)
                {
                    ready = value;
                    OnPropertyChanged("Ready");
                }
            }
        }

        /// <summary>
        /// Set when a move is started. UpdateStatus clears it only when the board reports idle and
        /// no axis reports Active. UpdateStatusIfActive uses it to decide whether polling is
        /// needed.
        /// </summary>
        private bool active;

        /// <summary>
        /// Cached display name. On the first read with Axes set, the non-null axis names are joined
        /// without separators, so axes named X and Y give "XY". Later changes to Axes do not
        /// rebuild it, and while Axes is null base.Name is returned.
        /// </summary>
        private string _name = null;
        public override string Name
        {
            get
            {
                if (_name == null && Axes != null)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Axes.Length; i++)
                    {
                        if (Axes[i] != null)
                        {
                            sb.Append(Axes[i].Name);
                        }
                    }
                    _name = sb.ToString();
                }
                return _name == null ? base.Name : _name;
            }
        }

        /// <summary>
        /// Parameterless constructor, as XML deserialization needs. It targets the default bus
        /// address and the ZP dual-stage node.
        /// </summary>
        public CondorControllerBoardDualStage()
            : this(BusAddress.DefaultAddress, (byte)EnDefaultNodeAddresses.addrCondorControllerDualStageZP)
        {
        }

        /// <summary>
        /// Creates the board without an explicit channel or type, passing null for both to the base
        /// constructor.
        /// </summary>
        public CondorControllerBoardDualStage(BusAddress a, byte nodeAddress) : this(null, a, nodeAddress, null)
        {
        }

        /// <summary>
        /// Added to the computed move duration to get the positioning timeout; an expected 2.5 s
        /// move times out after 5.5 s.
        /// </summary>
        TimeSpan timeoutMarginAbsPositioning = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Upper limit for the wait in InitStopWait until the board reports idle after INIT and
        /// STOP.
        /// </summary>
        TimeSpan timeoutInitStopWait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Full constructor; all communication setup happens in the base class.
        /// </summary>
        public CondorControllerBoardDualStage(ICommunicateLikeCondorExtended channel, BusAddress busAddress, byte nodeAddress, string type)
            : base(channel, busAddress, nodeAddress, type)
        {
        }

        /// <summary>
        /// Stays null unless SetupPerformanceCounters creates it for a known node; every use checks
        /// for null first.
        /// </summary>
        PerformanceCounter timeoutPositioningProblemCounter = null;

        void SetupPerformanceCounters()
        {
            // Runs once. Counters are created only while CommunicationProblemCounter is null and
            // the "WELRORA" category exists. Other node addresses leave both counters null, and
            // every Increment call checks for that. The final false opens the counters writable.
            if (CommunicationProblemCounter == null)
            {
                if (PerformanceCounterCategory.Exists("WELRORA"))
                {
                    // The node address selects which pair of counter names this board writes to,
                    // so XY, ZP and T stages are counted separately.
                    switch (NodeAddress)
                    {
                        case (byte)EnDefaultNodeAddresses.addrCondorControllerDualStageXY:
                            CommunicationProblemCounter = new PerformanceCounter("WELRORA", "# communication problems dualstage for xy-axes", "", false);
                            timeoutPositioningProblemCounter = new PerformanceCounter("WELRORA", "# timeout positioning with xy-axes", "", false);
                            break;

                        case (byte)EnDefaultNodeAddresses.addrCondorControllerDualStageZP:
                            CommunicationProblemCounter = new PerformanceCounter("WELRORA", "# communication problems dualstage for zp-axes", "", false);
                            timeoutPositioningProblemCounter = new PerformanceCounter("WELRORA", "# timeout positioning with zp-axes", "", false);
                            break;

                        case (byte)EnDefaultNodeAddresses.addrCondorControllerDualStageT:
                            CommunicationProblemCounter = new PerformanceCounter("WELRORA", "# communication problems dualstage for t-axis", "", false);
                            timeoutPositioningProblemCounter = new PerformanceCounter("WELRORA", "# timeout positioning with t-axis", "", false);
                            break;

                        default:
                            break;
                    }
                }
            }

        }

        /// <param name="axis">axis==0 represents xx-axis, axis==1 yy-axis</param>
        public void SetAxisParameters(int axis, AxisParameters axisParameters)
        {
            // Creates a two-slot array on first use. Axis 0 goes to slot 0 and any other number
            // goes to slot 1 but keeps that number in AxisNr. The command helpers treat every
            // AxisNr other than 0 as axis 1.
            if (Axes == null)
            {
                Axes = new AxisParameters[2];
            }

            axisParameters.AxisNr = axis;

            if (axis == 0)
            {
                Axes[0] = axisParameters;
            }
            else
            {
                Axes[1] = axisParameters;
            }
        }

        #pragma warning disable 1591
        /// <summary>
        /// Controls how much of this class's tracing is written, set by the switch name in the
        /// application configuration.
        /// </summary>
        private static TraceSwitch ts = new TraceSwitch("logControllerBoardDualStage", "");
        #pragma warning restore 1591

        /// <summary>
        /// Returns a new view bound to this instance, so its bindings follow the PropertyChanged
        /// notifications raised here.
        /// </summary>
        public UserControl GetUserControlDualStage()
        {
            return new UserControlDualStage() { DataContext = this };
        }

        /// <summary>
        /// Must run before other commands. Without axes it only logs. It raises the abort flag so a
        /// running wait loop releases the lock, then binds each axis to this board, sends its
        /// configured work area and reads status.
        /// </summary>
        public override void Initialize()
        {
            Utils.DisplayHeader(GetType().Name + "." + Name + ".Initialize");

            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            SetupPerformanceCounters();

            abortRequest = true;

            lock (syncObject)
            {
                for (int axisIndex = 0; axisIndex < Axes.Length; axisIndex++)
                {
                    AxisParameters axis = Axes[axisIndex];
                    if (axis != null)
                    {
                        Trace.WriteLineIf(ts.TraceInfo, axis.ToString());
                        if (axis != null)
                        {
                            axis.AssociateDualStage(this);
                            Trace.WriteLine(axis.ToString());
                            // Sends the configured limits, which HomeAllAxes and HomeSingleAxis
                            // temporarily widen to 0..maxWorkAreaInSteps.
                            SetWorkArea(axisIndex, axis.WorkAreaMinInSteps, axis.WorkAreaMaxInSteps);
                        }
                    }
                }

                UpdateStatus();  
                UpdateStatus();

                // On a new instance this changes false to true, which switches joystick mode off
                // and waits for idle; if the mode is already absolute, nothing is sent.
                MoveModeAbsolutePositioning = true;
            }
        }

        /// <summary>
        /// Enables or disables every configured axis not marked Disabled, without taking the lock.
        /// After enabling, boost is switched on for both axes with ramping off.
        /// </summary>
        public void EnableAxes(bool enable)
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(Name + string.Format(CultureInfo.InvariantCulture, ".EnableAxes({0})", enable));
            }

            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            for (int axisIndex = 0; axisIndex < Axes.Length; axisIndex++)
            {
                AxisParameters axis = Axes[axisIndex];
                if (axis != null && !axis.Disabled)
                {
                    EnableAxis(axis, enable);
                }
            }

            if (enable)
            {
                ApplyBoost();
            }
        }

        /// <summary>
        /// Reads both positions with STEP_GET. Each position is a signed 32-bit big-endian value:
        /// bytes 0 to 3 belong to axis 0 and bytes 4 to 7 to axis 1, so {0x00,0x00,0x01,0x2C} gives
        /// 300 steps. A null or short reply leaves the positions unchanged.
        /// </summary>
        public void UpdatePosition()
        {
            Trace.WriteLineIf(ts.TraceVerbose, GetType().Name + "." + Name + ".UpdatePosition");
            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            byte[] answer = SendCommandGetAnswer(CommandsStep.STEP_GET);
            if (answer != null)
            {
                if (answer.Length >= 7)
                {
                    AxisParameters axisParameters = Axes[0];
                    if (axisParameters != null)
                    {
                        axisParameters.UpdatePositionInSteps((((answer[0] << 8) + answer[1] << 8) + answer[2] << 8) + answer[3]);
                    }

                    if (Axes.Length > 1)
                    {
                        axisParameters = Axes[1];
                        if (axisParameters != null)
                        {
                            axisParameters.UpdatePositionInSteps((((answer[4] << 8) + answer[5] << 8) + answer[6] << 8) + answer[7]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as any configured axis reports Active; false when Axes is null or no axis
        /// is active.
        /// </summary>
        private bool anyAxisAxtive()
        {
            if (Axes != null)
            {
                for (int axisIndex = 0; axisIndex < Axes.Length; axisIndex++)
                {
                    AxisParameters axis = Axes[axisIndex];
                    if (axis != null && axis.Active)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes positions, then the ready and error state, then the optical sensors. The
        /// active flag is cleared only when the board is idle and no axis is active. The sensor
        /// step may disable an axis whose home and end sensors both read active.
        /// </summary>
        private void UpdateStatus()
        {
            UpdatePosition();

            if (UpdateReadyAndErrorState() && !anyAxisAxtive())
            {
                this.active = false;
            }

            UpdateHomeAndEndSensorValues();
        }

        /// <summary>
        /// Cheap polling entry: it talks to the board only while a move is believed to be running.
        /// </summary>
        public void UpdateStatusIfActive()
        {
            if (this.active || anyAxisAxtive())
            {
                UpdateStatus();
            }
        }

        /// <summary>
        /// Homes each enabled axis in index order under one lock. It first stops the board and
        /// waits for idle. Older firmware also gets an explicit INIT. Each enabled axis gets a
        /// full-range work area and is switched on before homing starts.
        /// </summary>
        public void HomeAllAxes()
        {
            Utils.DisplayHeader(GetType().Name + "." + Name + ".HomeAllAxes()");

            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            lock (syncObject)
            {
                InitStopWait();

                if (Version100 < MinimumVersion100)
                {
                    SendCmnd(Cmnd_Commands.STEP_CMD_INIT);
                }

                for (int axisIndex = 0; axisIndex < Axes.Length; axisIndex++)
                {
                    AxisParameters axis = Axes[axisIndex];
                    if (axis != null)
                    {
                        if (!axis.Disabled)
                        {
                            SetWorkArea(axisIndex, 0, maxWorkAreaInSteps);

                            EnableAxis(axis, true);
                        }
                    }
                }

                // wait till ready
                // switch nodes stepper off if timeouts or errors occured

                try
                {
                    // Marks the board active and homes the axes one after another. An exception
                    // from HomeSingleAxis (timeout, abort or a stalled axis) stops the loop, so
                    // later axes are not homed.
                    for (int axisIndex = 0; axisIndex < Axes.Length; axisIndex++)
                    {
                        AxisParameters axis = Axes[axisIndex];
                        if (axis != null && !axis.Disabled)
                        {
                            active = true;
                            HomeSingleAxis(axis);
                        }
                    }
                }
                finally
                {
                    // undo artificial working areas

                    for (int axisIndex = 0; axisIndex < Axes.Length; axisIndex++)
                    {
                        AxisParameters axis = Axes[axisIndex];
                        if (axis != null)
                        {
                            SetWorkArea(axisIndex, axis.WorkAreaMinInSteps, axis.WorkAreaMaxInSteps);
                        }
                    }
                }

                UpdatePosition();
            }
        }

        /// <summary>
        /// Ignored in absolute positioning mode. Speeds are normalized fractions, so the log
        /// multiplies by 100: 0.5 prints as 50.0%. Each axis converts its fraction to a one-byte
        /// speed value.
        /// </summary>
        public void MoveConstantVelocity(double speed0InPercentage, double speed1InPercentage)
        {
            if (MoveModeAbsolutePositioning) return;

            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            AxisParameters axis0 = Axes[0];
            AxisParameters axis1 = Axes.Length > 1 ? Axes[1] : null;

            Trace.WriteLineIf(ts.TraceInfo, string.Format(
                CultureInfo.InvariantCulture,
                "{0}.MoveConstantVelocity(speed0={1:F1}%, speed1={2:F1}%)",
                Name,
                100.0 * speed0InPercentage,
                100.0 * speed1InPercentage));

            byte speedValue0;
            if (axis0 != null)
            {
                speedValue0 = axis0.NormalizedSpeedToSpeedValue(speed0InPercentage);
            }
            else
            {
                // 0x7F is the no-motion value; it is used for a missing axis so that axis stays
                // still.
                speedValue0 = 0x7F;
            }

            byte speedValue1;
            if (axis1 != null)
            {
                speedValue1 = axis1.NormalizedSpeedToSpeedValue(speed1InPercentage);
            }
            else
            {
                speedValue1 = 0x7F;
            }

            // Any non-neutral value marks the board active, so UpdateStatusIfActive starts
            // polling.
            if (speedValue0 != 0x7F || speedValue1 != 0x7F)
            {
                active = true;
            }

            // A frame is sent only when at least one present axis's value differs from the value
            // it last sent. A joystick held still therefore does not repeat the same STEP_JDAT
            // frame.
            if ((axis0 != null && axis0.LastSpeedValueSent != speedValue0)
                ||
                (axis1 != null && axis1.LastSpeedValueSent != speedValue1)
               )
            {
                if (axis0 != null)
                {
                    axis0.LastSpeedValueSent = speedValue0;
                }

                if (axis1 != null)
                {
                    axis1.LastSpeedValueSent = speedValue1;
                }

                // Payload layout is a leading zero byte, then axis 0 speed, then axis 1 speed;
                // CommandMayBeLogged reads bytes 1 and 2 of this layout.
                byte[] data = new byte[] { 0, speedValue0, speedValue1 };
                if (ts.TraceVerbose)
                {
                    Trace.WriteLine(string.Format(
                        CultureInfo.InvariantCulture,
                        "STEP_JDAT(speedValue0={0:D3}, speedValue1={1:D3})",
                        speedValue0,
                        speedValue1));
                }
                SendCommand(CommandsStep.STEP_JDAT, data);
            }
        }

        /// <summary>
        /// Sets the flag before waiting for the lock. A homing or positioning loop on another
        /// thread that holds the lock sees it on its next poll and exits; then the stop commands
        /// are sent.
        /// </summary>
        public void Abort()
        {
            Trace.WriteLine(Name + ".Abort");
            abortRequest = true;
            lock (syncObject)
            {
                StopMoving();
            }
        }

        /// <summary>
        /// Mirrors a speed value around 127 by computing 254 minus the value, so 127 stays 127, 0
        /// becomes 254 and 200 becomes 54; 255 has no mirror below 255 and maps to 0.
        /// </summary>
        byte NegateVelocitySetpoint(byte velocity)
        {
            if (velocity < 255)
            {
                return (byte)(254 - velocity);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Only sends STEP_CMD_INIT, the same command that starts the stop and positioning
        /// sequences.
        /// </summary>
        public void RecoverFromToolProtectionError()
        {
            SendCmnd(Cmnd_Commands.STEP_CMD_INIT);
        }

        /// <summary>
        /// Common preamble for a two-axis move: refresh positions, mark active, make sure the mode
        /// is absolute, then send INIT and STOP once before either axis receives its own velocity
        /// and destination.
        /// </summary>
        void CombinedPrepareSetAbsPosition()
        {
            UpdatePosition();
            this.active = true;
            MoveModeAbsolutePositioning = true;
            SendCmnd(Cmnd_Commands.STEP_CMD_INIT);
            SendCmnd(Cmnd_Commands.STEP_CMD_STOP);
        }

        /// <summary>
        /// Moves both linear axes to the given positions. Returns false unless there are at least
        /// two axes and both implement IAxisLinear; otherwise it returns true. Targets are
        /// converted to steps with clipping. When both axes must move, both start with one GO and
        /// are waited for together.
        /// </summary>
        public bool SetAbsPositionsLinearAxes(double xPos, double yPos)
        {
            if (Axes != null && Axes.Length >= 2)
            {
                IAxisLinear axisLinearX = Axes[0] as IAxisLinear;
                IAxisLinear axisLinearY = Axes[1] as IAxisLinear;
                if (axisLinearX != null && axisLinearY != null)
                {
                    int newPosInStepsX = axisLinearX.ConvertPositionToStepsClipped(xPos);
                    int newPosInStepsY = axisLinearY.ConvertPositionToStepsClipped(yPos);

                    if (newPosInStepsX - axisLinearX.PositionInSteps != 0 && newPosInStepsY - axisLinearY.PositionInSteps != 0)
                    {
                        // both axes have to move
                        // get speed factors

                        int stepsPerSecX;
                        int timerDividerMinusOneX;
                        axisLinearX.GetSpeedParameters(out stepsPerSecX, out timerDividerMinusOneX);
                        // Duration is the distance divided by speed, computed from the positions
                        // cached before CombinedPrepareSetAbsPosition refreshes them. For example,
                        // 2000 steps at 1000 steps/s gives 2 s.
                        double durationX = Math.Abs((double)(newPosInStepsX - axisLinearX.PositionInSteps) / stepsPerSecX);

                        int stepsPerSecY;
                        int timerDividerMinusOneY;
                        axisLinearY.GetSpeedParameters(out stepsPerSecY, out timerDividerMinusOneY);
                        double durationY = Math.Abs((double)(newPosInStepsY - axisLinearY.PositionInSteps) / stepsPerSecY);

                        // STEP_TIMR carries a single value for the whole board, so both axes use
                        // the larger of the two dividers.
                        int maxTimerDividerMinusOne = Math.Max(timerDividerMinusOneX, timerDividerMinusOneY);

                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, " durationX = {0:F3} [s])", durationX));
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, " durationY = {0:F3} [s])", durationY));
                        Trace.WriteLine(string.Format("Movement in x direction {0} [steps/sec]", stepsPerSecX));
                        Trace.WriteLine(string.Format("Movement in y direction {0} [steps/sec]", stepsPerSecY));

                        // send preliminary commands to CONDOR controller board in one block
                        CombinedPrepareSetAbsPosition();

                        // prepare x and then y axis
                        PrepareSetAbsPosition(axisLinearX as AxisParameters, stepsPerSecX, maxTimerDividerMinusOne, newPosInStepsX);
                        PrepareSetAbsPosition(axisLinearY as AxisParameters, stepsPerSecY, maxTimerDividerMinusOne, newPosInStepsY);

                        // send commands to CONDOR controller board
                        double expectedDuration = Math.Max(durationX, durationY);
                        CombinedPositionGo(expectedDuration);
                        return true;
                    }
                    else
                    {
                        // At most one axis moves here; each such axis moves through its own
                        // SetAbsPositionLinear. If neither target differs, nothing is sent and
                        // true is still returned.
                        if (newPosInStepsX - axisLinearX.PositionInSteps != 0)
                        {
                            // only x - axis has to move
                            axisLinearX.SetAbsPositionLinear(xPos);
                        }

                        if (newPosInStepsY - axisLinearY.PositionInSteps != 0)
                        {
                            // only y - axis has to move
                            axisLinearY.SetAbsPositionLinear(yPos);
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A zero duration means neither axis has to move, so no GO is sent. Otherwise, after GO
        /// the ramping flags are cleared on every axis and the board is sent ramp off with boost
        /// on, then it waits until idle or the timeout and refreshes the positions.
        /// </summary>
        void CombinedPositionGo(double expectedDuration)
        {
            if (expectedDuration == 0.0)
            {
                // already there
                return;
            }

            Trace.WriteLine(Utils.Timestamp + " " + Name + string.Format(CultureInfo.InvariantCulture, ".CombinedPositionGo(expectedDuration = {0:F3} [s])", expectedDuration));
            SendCmnd(Cmnd_Commands.STEP_CMD_GO);

            if (Axes != null)
            {
                for (int i = 0; i < Axes.Length; i++)
                {
                    Axes[i].Ramping = false;
                }
            }

            SetRampAndBoost(false, true, false, true);
            SetAbsPositionWaitTillReady(expectedDuration);

            UpdatePosition();
        }

        /// <summary>
        /// Homes one axis. A null or Disabled axis returns without sending anything. The abort flag
        /// is raised before locking so a wait loop holding the lock releases it. Under the lock,
        /// the axis gets a full-range work area and is enabled, the sensors are read, and the board
        /// is stopped and set to the homing speed.
        /// </summary>
        public void HomeSingleAxis(AxisParameters axisParameters)
        {
            if (axisParameters == null)
            {
                Trace.WriteLine("no axisParameters");
                return;
            }

            Utils.DisplayHeader(string.Format(CultureInfo.InvariantCulture, "HomeSingleAxis('{0}')", axisParameters.Name));

            if (axisParameters.Disabled)
            {
                Trace.WriteLine("Disabled");
                return;
            }

            ReportProgressChange(0, string.Format(CultureInfo.InvariantCulture, "Homing {0}-axis", axisParameters.Name));
            abortRequest = true;

            lock (syncObject)
            {
                SetWorkArea(axisParameters.AxisNr, 0, maxWorkAreaInSteps);
                EnableAxis(axisParameters, true);

                UpdateHomeAndEndSensorValues();

                InitStopWait();

                int homingSpeed;
                int timerDividerMinusOne;
                axisParameters.GetSpeedParametersHoming(out homingSpeed, out timerDividerMinusOne);

                SetVelocity(axisParameters, homingSpeed, timerDividerMinusOne);

                // If the axis already sits on its home sensor, it first moves off, so the homing
                // command starts from outside the sensor.
                if (axisParameters.SensorHome)
                {
                    ReportProgressChange(0, string.Format("Moving {0}-axis away from home sensor", axisParameters.Name));
                    axisParameters.MoveAwayFromHomeSensor();
                }

                SendCmnd(axisParameters.AxisNr == 0 ? Cmnd_Commands.STEP_CMD_HOM0 : Cmnd_Commands.STEP_CMD_HOM1);

                bool ready = UpdateReadyAndErrorState();

                UpdatePosition();

                // The timeout comes from the axis configuration. The flag is cleared only now, so
                // only abort requests that arrive after the homing command has been sent end this
                // loop.
                TimeSpan timeoutHoming = axisParameters.GetTimeoutHoming();
                DateTime timeoutAt = DateTime.Now + timeoutHoming;
                abortRequest = false;

                // Taken once, right after the homing command has been sent.
                int oldPos = axisParameters.PositionInSteps;
                
                // Polls once per second. A timeout stops the board, disables the axis, increments
                // the counter when present and throws. An abort request also stops the board and
                // disables the axis, then throws.
                while (!ready || abortRequest)
                {
                    if (DateTime.Now > timeoutAt)
                    {
                        if (timeoutPositioningProblemCounter != null)
                            timeoutPositioningProblemCounter.Increment();

                        InitStopWait();
                        EnableAxis(axisParameters, false);

                        throw new TimeoutWhileHomingException(string.Format(CultureInfo.InvariantCulture, "Timeout ({0:F0} seconds) when homing {1}-axis", timeoutHoming.TotalSeconds, axisParameters.Name));
                    }
                    else if (abortRequest)
                    {
                        InitStopWait();
                        EnableAxis(axisParameters, false);
                        throw new HomingAbortedException(string.Format("Homing of {0}-axis aborted because of abort request", axisParameters.Name));
                    }

                    Thread.Sleep(waitTime);

                    ready = UpdateReadyAndErrorState();
                    UpdatePosition();

                    // Stall check: if the position still equals the start position after a poll,
                    // the axis is assumed blocked and a ToolProtectionException is thrown. A start
                    // position of 0 turns this check off.
                    if (oldPos != 0 && oldPos == axisParameters.PositionInSteps)
                    {
                        throw new ToolProtectionException(string.Format("{0}-axis is not moving. Possibly because of toolprotection error", axisParameters.Name));
                    }
                }

                // After homing, the axis moves to its configured home offset if that is non-zero,
                // then STEP_XTRA NUL0 or NUL1 is sent for that axis.
                if (ready)
                {
                    Trace.WriteLine(Utils.Timestamp + string.Format(" Homing '{0}' ready", axisParameters.Name));

                    int speed;
                    int timerDividerMinusOne_;
                    int homeOffsetInSteps;
                    axisParameters.GetParametersHomeOffset(out speed, out timerDividerMinusOne_, out homeOffsetInSteps);

                    if (homeOffsetInSteps != 0)
                    {
                        ReportProgressChange(0, string.Format("Moving {0}-axis to home offset position", axisParameters.Name));
                        SetAbsPosition(axisParameters, speed, timerDividerMinusOne_, homeOffsetInSteps);
                    }

                    SendXtra((axisParameters.AxisNr == 0 ? Xtra_Parameters.STEP_XTA_NUL0 : Xtra_Parameters.STEP_XTA_NUL1));

                    UpdatePosition();
                }
                else
                {
                    OnNewErrorMsg(string.Format(CultureInfo.InvariantCulture, "Homing '{0}' aborting...", axisParameters.Name));
                    InitStopWait();

                    EnableAxis(axisParameters, false);
                }

                UpdatePosition();
            }
        }

        /// <summary>
        /// Polls position and state once per second until the board is idle. The timeout is the
        /// expected duration plus 3 s, so 2 s allows 5 s. A timeout only logs and increments the
        /// counter; it neither stops the motors nor throws. An abort request sends the stop
        /// commands. The flag is cleared at entry, so only requests made during the wait count.
        /// </summary>
        void SetAbsPositionWaitTillReady(double expectedDuration)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);

                TimeSpan timeout = TimeSpan.FromSeconds(expectedDuration) + timeoutMarginAbsPositioning;
                DateTime timeoutAt = DateTime.Now + timeout;
                this.abortRequest = false;

                bool ready = false;
                do
                {
                    UpdatePosition();
                    ready = UpdateReadyAndErrorState();

                    if (!ready)
                    {
                        if (DateTime.Now > timeoutAt)
                        {
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Timeout ({0:F1} seconds) in {1}.SetAbsPosition", timeout.TotalSeconds, this.Name));
                            if (timeoutPositioningProblemCounter != null)
                                timeoutPositioningProblemCounter.Increment();
                            break;
                        }
                        else if (abortRequest)
                        {
                            StopMoving();
                            Trace.WriteLine("Aborting SetAbsPosition because of abort request received");
                            break;
                        }

                        Thread.Sleep(waitTime);
                    }
                }
                while (!ready);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncObject);
            }
        }

        /// <summary>
        /// Loads velocity, destination and ramping for one axis without sending GO, so
        /// CombinedPositionGo can later start both axes with one command.
        /// </summary>
        void PrepareSetAbsPosition(AxisParameters axisParameters, int stepsPerSec, int timerDividerMinusOne, int newposInSteps)
        {
            if (axisParameters == null)
            {
                Trace.WriteLine("no axisParameters");
            }

            if (newposInSteps == axisParameters.PositionInSteps)
            {
                Trace.WriteLine(axisParameters.Name + ": already positioned");
            }

            Trace.WriteLine(Utils.Timestamp + string.Format(
                CultureInfo.InvariantCulture,
                " PrepareSetAbsPosition('{0}', velocity = {1} [stepsPerSec], newpos = {2} [steps])",
                axisParameters.Name,
                stepsPerSec,
                newposInSteps
            ));

            bool ramping;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);

                SetVelocity(axisParameters, stepsPerSec, timerDividerMinusOne);

                SetDestination(axisParameters, newposInSteps);

                // The axis decides from the requested speed whether the move needs ramping.
                ramping =
                    axisParameters.IsRampingRequired(stepsPerSec);

                SetRamping(axisParameters, ramping);

                // await synchronization via SetAbsPositionWaitTillReady
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncObject);
            }
        }

        /// <summary>
        /// Moves one axis and blocks until the board is idle or the wait times out. It returns
        /// early without a move when the axis is disabled or already at the target. The expected
        /// duration is the distance divided by speed: from 1000 to 4000 steps at 1500 steps/s is 2
        /// s.
        /// </summary>
        public void SetAbsPosition(AxisParameters axisParameters, int stepsPerSec, int timerDividerMinusOne, int newposInSteps)
        {
            if (axisParameters == null)
            {
                Trace.WriteLine("no axisParameters");
                return;
            }

            if (axisParameters.Disabled)
            {
                return;
            }

            UpdatePosition();

            if (newposInSteps == axisParameters.PositionInSteps)
            {
                Trace.WriteLine(axisParameters.Name + ": already positioned");
                return;
            }

            this.active = true;

            double expectedDurationInSec = Math.Abs((double)(newposInSteps - axisParameters.PositionInSteps) / stepsPerSec);

            if (ts.TraceVerbose)
            {
                Utils.DisplayHeader(string.Format(
                    CultureInfo.InvariantCulture,
                    "SetAbsPosition('{0}', velocity = {1} [stepsPerSec], newpos = {2} [steps], expectedDuration = {3} [s])",
                    axisParameters.Name,
                    stepsPerSec,
                    newposInSteps,
                    expectedDurationInSec
                ));
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);

                MoveModeAbsolutePositioning = true;     // will prepare MM for abs pos, only necessary once

                SendCmnd(Cmnd_Commands.STEP_CMD_INIT);   // boot DSP
                SendCmnd(Cmnd_Commands.STEP_CMD_STOP);    // all motor stop

                // set other parameters
                SetVelocity(axisParameters, stepsPerSec, timerDividerMinusOne);   // set Motor Speed
                SetDestination(axisParameters, newposInSteps);    // set final motor position

                bool ramping =
                    axisParameters.IsRampingRequired(stepsPerSec);

                SetRamping(axisParameters, ramping);

                // go
                SendCmnd(Cmnd_Commands.STEP_CMD_GO);

                // Once the move has started, the ramping flag for this axis is sent again as off.
                if (ramping)
                {
                    SetRamping(axisParameters, false);
                }

                SetAbsPositionWaitTillReady(expectedDurationInSec);

                UpdatePosition();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncObject);
            }
        }

        /// <summary>
        /// Sends INIT, then a stop to each axis; it is called under the lock by Abort and Dispose,
        /// and by the positioning wait when an abort is seen.
        /// </summary>
        private void StopMoving()
        {
            Trace.WriteLine(this.Name + ".StopMoving");

            SendCmnd(Cmnd_Commands.STEP_CMD_INIT);	            // Boot DSP
            SendCmnd(Cmnd_Commands.STEP_CMD_STP0);               // Motor 'x' and 'y' ramp down and stop
            SendCmnd(Cmnd_Commands.STEP_CMD_STP1);
        }

        /// <summary>
        /// Decodes the STEP_STAT reply. Bytes 0 and 1 hold the error code of axis 0 and axis 1: 1
        /// marks a home sensor error, 2 an end sensor error and 0xFF a TP error. Byte 2 is the
        /// command state, and only STEP_CMD_IDLE counts as ready. A null or shorter-than-four-byte
        /// reply returns false without touching Ready, so callers keep polling until their timeout.
        /// </summary>
        private bool UpdateReadyAndErrorState()
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(GetType().Name + "." + Name + "UpdateReadyAndErrorState");
            }
            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return false;
            }

            byte[] answer = SendCommandGetAnswer(CommandsStep.STEP_STAT);

            if (answer != null)
            {
                if (answer.Length >= 4)
                {
                    AxisParameters axisParameters = Axes[0];
                    if (axisParameters != null)
                    {
                        byte answerB0 = answer[0];
                        axisParameters.SensorHomeError = answerB0 == 1 ? true : false;
                        axisParameters.SensorEndError = answerB0 == 2 ? true : false;
                        axisParameters.TPError = answerB0 == 0xff ? true : false;
                    }

                    if (Axes.Length > 1)
                    {
                        axisParameters = Axes[1];
                        if (axisParameters != null)
                        {
                            byte answerB1 = answer[1];
                            axisParameters.SensorHomeError = answerB1 == 1 ? true : false;
                            axisParameters.SensorEndError = answerB1 == 2 ? true : false;
                            axisParameters.TPError = answerB1 == 0xff ? true : false;
                        }
                    }

                    Cmnd_Commands cmdState = (Cmnd_Commands)answer[2];

                    if (ts.TraceVerbose)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                            "cmd = {0} ({1})",
                            (byte)cmdState,
                            cmdState));
                    }

                    Ready = cmdState == Cmnd_Commands.STEP_CMD_IDLE;
                    return Ready;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the optical sensors with STEP_OPTO. Bytes 0 and 1 are home and end of axis 0,
        /// bytes 2 and 3 those of axis 1, and a zero byte means the sensor is active.
        /// </summary>
        private void UpdateHomeAndEndSensorValues()
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(GetType().Name + "." + Name + ".UpdateHomeAndEndSensorValues");
            }
            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            byte[] answer = SendCommandGetAnswer(CommandsStep.STEP_OPTO);
            if (answer != null)
            {
                if (answer.Length >= 4)
                {
                    AxisParameters axisParameters = Axes[0];
                    if (axisParameters != null)
                    {
                        axisParameters.SensorHome = answer[0] != 0 ? false : true;
                        axisParameters.SensorEnd = answer[1] != 0 ? false : true;
                        // Home and end cannot both be active on a working axis. In that case the
                        // axis is reported, switched off and marked Disabled, and from then on the
                        // work-area, enable, velocity and destination helpers skip it. EnableAxis
                        // must come before setting Disabled, because it does nothing for an axis
                        // already marked Disabled.
                        if (axisParameters.SensorHome && axisParameters.SensorEnd && !axisParameters.Disabled)
                        {
                            OnNewErrorMsg(string.Format("home/end sensors malfunction of axis {0}", axisParameters.Name));
                            EnableAxis(axisParameters, false);
                            axisParameters.Disabled = true;
                        }
                    }

                    if (Axes.Length > 1)
                    {
                        axisParameters = Axes[1];
                        if (axisParameters != null)
                        {
                            axisParameters.SensorHome = answer[2] != 0 ? false : true;
                            axisParameters.SensorEnd = answer[3] != 0 ? false : true;
                            if (axisParameters.SensorHome && axisParameters.SensorEnd && !axisParameters.Disabled)
                            {
                                OnNewErrorMsg(string.Format("home/end sensors malfunction of axis {0}", axisParameters.Name));
                                EnableAxis(axisParameters, false);
                                axisParameters.Disabled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the board-wide timer divider as one byte; only the low 8 bits survive, so 300 is
        /// sent as 44.
        /// </summary>
        private void SetTimerDividerMinusOne(int timerDividerMinusOne)
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(string.Format(
                    CultureInfo.InvariantCulture,
                    "SetTimerDividerMinusOne({0})",
                    timerDividerMinusOne));
            }

            SendCommand(CommandsStep.STEP_TIMR, (byte)timerDividerMinusOne);
        }

        /// <summary>
        /// Sends the speed as a 16-bit big-endian value to the axis's NVL command, so 1500 steps/s
        /// becomes {0x05, 0xDC}. It then sends the shared timer divider. Null or disabled axes send
        /// nothing.
        /// </summary>
        private void SetVelocity(AxisParameters axisParameters, int stepsPerSec, int timerDividerMinusOne)
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "SetVelocity({0} steps/s)", stepsPerSec));
            }

            if (axisParameters == null)
            {
                Trace.WriteLine("no axisParameters");
                return;
            }

            if (axisParameters.Disabled)
            {
                return;
            }

            byte[] data = new byte[] { (byte)(stepsPerSec >> 8), (byte)stepsPerSec };
            if (axisParameters.AxisNr == 0)
            {
                SendCommand(CommandsStep.STEP_NVL0, data);
            }
            else
            {
                SendCommand(CommandsStep.STEP_NVL1, data);
            }

            SetTimerDividerMinusOne(timerDividerMinusOne);
        }

        /// <summary>
        /// Collects joystick acceleration and decrement factors from each present axis and uses the
        /// defaults 20 and 3 for a missing one. The larger of the axis dividers becomes the shared
        /// timer divider.
        /// </summary>
        private void SetVelocityManualModeDual()
        {
            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            int speed0;
            int speed1;

            int speedFactor0 = 20;
            int speedDecrement0 = 3;
            int speedFactor1 = 20;
            int speedDecrement1 = 3;

            int divider0 = 1;
            int divider1 = 1;

            AxisParameters axisParameters = Axes[0];
            if (axisParameters != null)
            {
                speedFactor0 = axisParameters.AccelerationFactorJoystickControlledMoves;
                speedDecrement0 = axisParameters.SpeedDecrementFactorJoystickControlledMoves;

                axisParameters.GetSpeedParametersManualControl(out speed0, out divider0);
            }

            int timerDividerMinusOne;

            if (Axes.Length > 1)
            {
                speed1 = 1;
                divider1 = 1;

                axisParameters = Axes[1];
                if (axisParameters != null)
                {
                    speedFactor1 = axisParameters.AccelerationFactorJoystickControlledMoves;
                    speedDecrement1 = axisParameters.SpeedDecrementFactorJoystickControlledMoves;

                    axisParameters.GetSpeedParametersManualControl(out speed1, out divider1);
                }

                timerDividerMinusOne = Math.Max(divider0, divider1);
            }
            else
            {
                timerDividerMinusOne = divider0;
            }

            // Factors are sent as single bytes, so values above 255 are limited to 255 before the
            // cast; there is no lower bound.
            if (speedFactor0 > 255)
            {
                speedFactor0 = 255;
            }

            if (speedDecrement0 > 255)
            {
                speedDecrement0 = 255;
            }

            if (speedFactor1 > 255)
            {
                speedFactor1 = 255;
            }

            if (speedDecrement1 > 255)
            {
                speedDecrement1 = 255;
            }

            SetJprm((byte)speedFactor0, (byte)speedDecrement0, (byte)speedFactor1, (byte)speedDecrement1);
            // Sends the one-byte STEP_JSWP form with the value false.
            SetJswp(false);

            SetTimerDividerMinusOne(timerDividerMinusOne);
        }

        /// <summary>
        /// Switches joystick mode off, then stops the board and waits up to the init timeout for
        /// idle, all under the lock.
        /// </summary>
        private void PrepareMoveModeAbsolutePositioning()
        {
            if (ts.TraceVerbose)
            {
                Utils.DisplayHeader(this.Name + ".PrepareMoveModeAbsolutePositioning()");
            }

            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);

                SetJMod(false);   // switch off joystick mode

                InitStopWait();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncObject);
            }
        }

        /// <summary>
        /// Raises the abort flag to get the lock from any running wait loop. Under the lock it
        /// sends INIT, turns boost on, restores the configured work areas, stops and waits for
        /// idle, sends the joystick parameters and finally switches joystick mode on.
        /// </summary>
        private void PrepareMoveModeJoystickControlled()
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(this.Name + ".PrepareMoveModeJoystickControlled()");
            }

            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            abortRequest = true;

            lock (syncObject)
            {
                SendCmnd(Cmnd_Commands.STEP_CMD_INIT);   // boot DSP

                ApplyBoost();

                for (int axisIndex = 0; axisIndex < Axes.Length; axisIndex++)
                {
                    AxisParameters axis = Axes[axisIndex];
                    if (axis != null)
                    {
                        SetWorkArea(axisIndex, axis.WorkAreaMinInSteps, axis.WorkAreaMaxInSteps);
                    }
                }

                InitStopWait();
                SetVelocityManualModeDual();
                SetJMod(true);
            }
        }

        /// <summary>
        /// Sends the target as a 32-bit big-endian value to DES0 or DES1: 70000 becomes {0x00,
        /// 0x01, 0x11, 0x70}, and negative targets are sent in two's complement. Null or disabled
        /// axes send nothing.
        /// </summary>
        private void SetDestination(AxisParameters axisParameters, int pos)
        {
            if (axisParameters == null)
            {
                Trace.WriteLine("no axisParameters");
                return;
            }

            if (axisParameters.Disabled)
            {
                return;
            }

            if (ts.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "SetDestination('{0}', pos={1} steps)",
                    axisParameters.Name,
                    pos));
            }

            byte[] data = new byte[] { (byte)(pos >> 24), (byte)(pos >> 16), (byte)(pos >> 8), (byte)(pos) };
            if (axisParameters.AxisNr == 0)
            {
                SendCommand(CommandsStep.STEP_DES0, data);
            }
            else
            {
                SendCommand(CommandsStep.STEP_DES1, data);
            }
        }

        /// <summary>
        /// Sends INIT and STOP, then polls state: the first read is immediate and the later reads
        /// come about once a second. After 5 s it only logs and returns, so callers go on even if
        /// the board never reported idle.
        /// </summary>
        private void InitStopWait()
        {
            SendCmnd(Cmnd_Commands.STEP_CMD_INIT);    // Boot DSP
            SendCmnd(Cmnd_Commands.STEP_CMD_STOP);    // stop cmd

            TimeSpan timeout = this.timeoutInitStopWait;
            DateTime timeoutTime = DateTime.Now + timeout;
            for (bool ready = UpdateReadyAndErrorState(); !ready; ready = UpdateReadyAndErrorState())
            {
                if (DateTime.Now > timeoutTime)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Timeout ({0:F0} seconds) in InitStopWait", timeout.TotalSeconds));
                    break;
                }

                Thread.Sleep(waitTime);
            }
        }

        /// <summary>
        /// Six-byte STEP_JMOD payload in which only the first byte changes: 1 turns joystick mode
        /// on and 0 turns it off. The remaining five bytes are the same in both modes.
        /// </summary>
        void SetJMod(bool enable)
        {
            byte[] data = new byte[] { 0, 0xff, 127, 127, 0, 120 };

            data[0] = (byte)(enable ? 1 : 0);

            SendCommand(CommandsStep.STEP_JMOD, data);
        }

        /// <summary>
        /// Sends a raw byte with STEP_TIMR, the same command SetTimerDividerMinusOne uses.
        /// </summary>
        private void SetTimer(byte b)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "SetTimer({0})", b));
            SendCommand(CommandsStep.STEP_TIMR, b);
        }

        /// <summary>
        /// Two-byte STEP_JSWP form with one flag per axis, axis 0 first; the one-argument overload
        /// sends a single byte instead.
        /// </summary>
        private void SetJswp(bool swapAxis0, bool swapAxis1)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "SetJswp({0}, {1})", swapAxis0, swapAxis1));
            byte[] data = new byte[] { (byte)(swapAxis0 ? 1 : 0), (byte)(swapAxis1 ? 1 : 0) };
            SendCommand(CommandsStep.STEP_JSWP, data);
        }

        /// <summary>
        /// Payload order is axis 0 factor, axis 0 decrement, axis 1 factor, axis 1 decrement.
        /// </summary>
        private void SetJprm(byte axis0SpeedFactor, byte axis0SpeedDecrement, byte axis1SpeedFactor, byte axis1SpeedDecrement)
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "SetJprm({0}, {1}, {2}, {3})", axis0SpeedFactor, axis0SpeedDecrement, axis1SpeedFactor, axis1SpeedDecrement));
            }

            byte[] data = new byte[]{axis0SpeedFactor, axis0SpeedDecrement, axis1SpeedFactor, axis1SpeedDecrement};
            SendCommand(CommandsStep.STEP_JPRM, data);
        }

        private void SetJswp(bool swap)
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "SetJswp({0})", swap));
            }

            byte[] data = new byte[] { (byte)(swap ? 1 : 0) };
            SendCommand(CommandsStep.STEP_JSWP, data);
        }

        /// <summary>
        /// Sends the work-area limits of one axis, selected by array index: index 0 uses WRK0 and
        /// any other index WRK1. The payload is eight bytes, min then max, each 32-bit big-endian,
        /// so maxWorkAreaInSteps is sent as four 0xFF bytes. Null or disabled axes are skipped, and
        /// the trace shows only the maximum.
        /// </summary>
        private void SetWorkArea(int axis, uint minInSteps, uint maxInSteps)
        {
            if (Axes == null)
            {
                Trace.WriteLine("-> No Axes for DualStage on node " + NodeAddress.ToString("X2"));
                return;
            }

            AxisParameters axisParameters = Axes[axis];
            if (axisParameters == null)
            {
                return;
            }

            if (axisParameters.Disabled)
            {
                return;
            }

            if (ts.TraceInfo)
            {
                Trace.WriteLine(string.Format(
                    CultureInfo.InvariantCulture,
                    "SetWorkArea('{0}', {1} steps)",
                    axisParameters.Name,
                    maxInSteps));
            }

            byte[] data =
                new byte[]{
			        (byte)(minInSteps >> 24), (byte)(minInSteps >> 16), (byte)(minInSteps >> 8), (byte)(minInSteps),
			        (byte)(maxInSteps >> 24), (byte)(maxInSteps >> 16), (byte)(maxInSteps >> 8), (byte)(maxInSteps)
                };

            if (axis == 0)
            {
                SendCommand(CommandsStep.STEP_WRK0, data);
            }
            else
            {
                SendCommand(CommandsStep.STEP_WRK1, data);
            }
        }

        /// <summary>
        /// Switches one axis on or off with STEP_XTRA, choosing the code by AxisNr. An axis marked
        /// Disabled gets neither command.
        /// </summary>
        private void EnableAxis(AxisParameters axisParameters, bool enable)
        {
            if (axisParameters == null)
            {
                Trace.WriteLine("no axisParameters");
                return;
            }

            if (axisParameters.Disabled)
            {
                return;
            }

            if (ts.TraceInfo)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "EnableAxis('{0}', {1})", axisParameters.Name, enable));
            }
            if (enable)
            {
                SendXtra(axisParameters.AxisNr == 0 ? Xtra_Parameters.STEP_XTA_ENA0 : Xtra_Parameters.STEP_XTA_ENA1);
            }
            else
            {
                SendXtra(axisParameters.AxisNr == 0 ? Xtra_Parameters.STEP_XTA_DIS0 : Xtra_Parameters.STEP_XTA_DIS1);
            }
        }

        /// <summary>
        /// Sends the parameter as the single payload byte of STEP_XTRA.
        /// </summary>
        private void SendXtra(Xtra_Parameters b)
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "  SendXtra({0})", b));
            }

            SendCommand(CommandsStep.STEP_XTRA, (byte)b);
        }

        /// <summary>
        /// Reads two signed 16-bit big-endian counters, one per axis; {0xFF, 0xFE} gives -2. A null
        /// or short reply yields 0 for both.
        /// </summary>
        private void GetSCnt(out short scntAxis0, out short scntAxis1)
        {
            Trace.WriteLine("GetSCnt");
            byte[] answer = SendCommandGetAnswer(CommandsStep.STEP_SCNT);
            if (answer != null)
            {
                if (answer.Length >= 4)
                {
                    scntAxis0 = (short)(((answer[0] << 8) + answer[1]));
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "  scntAxis0 = {0}", scntAxis0));
                    scntAxis1 = (short)(((answer[2] << 8) + answer[3]));
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "  scntAxis1 = {0}", scntAxis1));
                    return;
                }
            }
            scntAxis0 = 0;
            scntAxis1 = 0;
        }

        /// <summary>
        /// Ramp off and boost on for both axes; the same flags are sent after every combined GO.
        /// </summary>
        private void ApplyBoost()
        {
            SetRampAndBoost(false, true, false, true);
        }

        /// <summary>
        /// Turns ramp and boost off for both axes.
        /// </summary>
        public void EnterLowPowerMode()
        {
            SetRampAndBoost(false, false, false, false);
        }

        /// <summary>
        /// Stores the flag on the given axis, then sends the stored ramping flags of both axes
        /// together, because one STEP_RABO frame carries both axes. Boost is always on here. If
        /// only axis 1 ramps, the payload is {0, 1, 1, 1}.
        /// </summary>
        private void SetRamping(AxisParameters axisParameters, bool ramping)
        {
            bool rampAxis0 = false;
            bool rampAxis1 = false;

            axisParameters.Ramping = ramping;

            if (Axes != null)
            {
                if (Axes.Length > 0)
                {
                    if (Axes[0] != null)
                    {
                        rampAxis0 = Axes[0].Ramping;
                    }
                    if (Axes.Length > 1)
                    {
                        if (Axes[1] != null)
                        {
                            rampAxis1 = Axes[1].Ramping;
                        }
                    }
                }
            }
            SetRampAndBoost(rampAxis0, true, rampAxis1, true);
        }

        /// <summary>
        /// Payload order is ramp 0, ramp 1, boost 0, boost 1, which differs from the parameter
        /// order.
        /// </summary>
        private void SetRampAndBoost(bool rampAxis0, bool boostAxis0, bool rampAxis1, bool boostAxis1)
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(Name + string.Format(CultureInfo.InvariantCulture,
                    ".SetRampAndBoost(rampAxis0 = {0}, boostAxis0 = {1}, rampAxis1 = {2}, boostAxis1 = {3})",
                    rampAxis0, boostAxis0, rampAxis1, boostAxis1));
            }

            byte[] data =
                new byte[] {
                    (byte)(rampAxis0 ? 1 : 0),
                    (byte)(rampAxis1 ? 1 : 0),
                    (byte)(boostAxis0 ? 1 : 0),
                    (byte)(boostAxis1 ? 1 : 0)
                };

            SendCommand(CommandsStep.STEP_RABO, data);

            if (Version100 < MinimumVersion100)
            {
                // in controllers running lower firmware versions sometimes the commands got lost
                SendCommand(CommandsStep.STEP_RABO, data);
            }
        }

        /// <summary>
        /// Wraps a sub-command as the one-byte payload of STEP_CMND.
        /// </summary>
        private void SendCmnd(Cmnd_Commands b)
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "SendCmnd({0})",
                    b));
            }

            SendCommand(CommandsStep.STEP_CMND, (byte)b);
        }


        /// <summary>
        /// Helpers that pass the numeric code together with the enum name to the base-class send
        /// methods.
        /// </summary>
        private byte[] SendCommandGetAnswer(CommandsStep cmd)
        {
            return SendCommandGetAnswer((byte)cmd, cmd.ToString(), true);
        }

        private void SendCommand(CommandsStep cmd, byte b)
        {
            SendCommand((byte)cmd, cmd.ToString(), new byte[] { b });
        }

        private void SendCommand(CommandsStep cmd, byte[] data)
        {
            SendCommand((byte)cmd, cmd.ToString(), data);
        }

    }
}
