using System;
using System.Diagnostics;
using System.Globalization;
using WELRORA.CondorCommunicationShared;
using WELRORA.CondorCommunication;
using WELRORA.Interfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorDevices
{
#pragma warning disable 612, 618
    /// <summary>
    /// HumanInput Device Type which uses the analoge inputs on a controller board joystick
    /// </summary>
    public class CondorControllerBoardJoystick : CondorControllerBoard, IHumanInputDevice
    {
#pragma warning disable 169
        private static TraceSwitch ts = new TraceSwitch("logControllerBoardJoystick", "");
#pragma warning restore 169


        /// <summary>
        /// Commands of the Joystick of Condor system
        /// </summary>
        public enum CommandsJoystick : byte
        {
            /// <summary>
            /// Get joystick values
            /// </summary>
            JOYS_GET = 5,

            /// <summary>
            /// Get device type
            /// </summary>
            CTRL_TYPE = 224,

            CTRL_VERS = 225,

            CTRL_DATE = 226,

            CTRL_ADDR = 227
        }


        /// <summary>
        /// Check if the sent cmd can be logged or not. Commands which poll for some value are not logged. Commands which 
        /// set some value, e.g. sending a target position are logged.
        /// </summary>
        /// <param name="b">byte (a command code)</param>
        /// <returns>bool</returns>
        public static bool CommandMayBeLogged(byte b)
        {
            // JOYS_GET is polled on every read, so it stays out of the log. Command bytes not in
            // the enum fall to default and are logged.
            switch ((CommandsJoystick)b)
            {
                case CommandsJoystick.JOYS_GET:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Minimum board firmware version which is known to work with this class
        /// </summary>
        public override int MinimumVersion100
        {
            get { return 121; }
        }


        /// <summary>
        /// The last raw reading. ButtonState changes only after two equal readings in a row.
        /// </summary>
        private JoystickButtons _previousButtonState;

        /// <summary>
        /// Property for recording the pressed joystick buttons
        /// Values:
        ///   not pressed: 0
        ///   Bit0..Bit5 - buttons of joystick 0
        ///   Bit8..Bit13 - buttons of joystick 1
        /// </summary>
        private JoystickButtons _buttonState;

        public JoystickButtons ButtonState
        {
            get
            {
                return _buttonState;
            }
            set
            {
                // Events fire only on a change. A held button raises ButtonPressed once, and its
                // release raises it again with 0.
                if (_buttonState != value) // only if joystick button state changed, perform the actions
                {
                    _buttonState = value;

                    OnPropertyChanged("ButtonState");

                    OnButtonPressed(new ButtonPressedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Analog joystick attributes, one entry per axis.
        /// </summary>
        public JoystickValue[] JoystickValues { get; set; }

        #region constructors
        /// <summary>
        /// CondorControllerBoardJoystick
        /// </summary>
        public CondorControllerBoardJoystick()
            : this(BusAddress.Bus1, 0x20)
        {
        }

        /// <summary>
        /// CondorControllerBoardJoystick
        /// </summary>
        /// <param name="a">channel identifier</param>
        /// <param name="nodeAddress">bus address Node Adress 1 for controller board joystick is set to 0x20</param>
        public CondorControllerBoardJoystick(BusAddress a, byte nodeAddress)
            : this(null, a, nodeAddress, null)
        {
        }


        /// <summary>
        /// CondorControllerBoardJoystick
        /// </summary>
        /// <param name="channel">communication channel, e.g. serial port channel</param>
        /// <param name="busAddress">controllerboard</param>
        /// <param name="nodeAddress">bus address Node Adress 1 for controller board joystick is set to 0x20</param>
        public CondorControllerBoardJoystick(ICommunicateLikeCondorExtended channel, BusAddress busAddress, byte nodeAddress, string type)
            : base(channel, busAddress, nodeAddress, type)
        {
            // One entry per analog axis, in the order GetValues reads them: 0 is joystick 0
            // left/right, 1 is joystick 0 up/down, 2 is joystick 1 left/right, 3 is joystick 1
            // up/down.
            JoystickValues = new JoystickValue[4];
            for (int axis = 0; axis < JoystickValues.Length; axis++)
            {
                JoystickValues[axis] = new JoystickValue();
            }

            JoystickValues[2].ProfileFunction = "(x/20)^3";
        }
        #endregion constructors



        /// <summary>
        /// By a scan request and asking the answers for the attributes the joystick device is identified
        /// </summary>
        public override void Initialize()
        {
            Utils.DisplayHeader(GetType().Name + ".Initialize");

            // The counter is created only when the "WELRORA" category is installed. Otherwise
            // CommunicationProblemCounter is left as it was.
            if (System.Diagnostics.PerformanceCounterCategory.Exists("WELRORA"))
            {
                CommunicationProblemCounter = new PerformanceCounter("WELRORA", "# communication problems joystick", "", false);
            }

            // This only traces readings; Initialize continues whatever they are.
            CheckJoysticksConnected();

            Properties.Settings settings = Properties.Settings.Default;
            Trace.WriteLine("MapJoystickButtonAToTest = " + settings.MapJoystickButtonAToTest);
        }



        /// <summary>
        /// Check if all four joystick axis have sensful values
        /// </summary>
        private void CheckJoysticksConnected()
        {
            Trace.WriteLine("CheckJoysticksConnected");

            byte[] result = SendCommand(CommandsJoystick.JOYS_GET);
            byte[] joystickvalues = new byte[4];
            // Reply layout: bytes 0 and 1 hold the button codes, and bytes 2..5 hold the four axis
            // readings.
            if (result != null && result.Length > 6)
            {
                joystickvalues[0] = result[2];
                joystickvalues[1] = result[3];
                joystickvalues[2] = result[4];
                joystickvalues[3] = result[5];

                for (int i = 0; i < joystickvalues.Length; i++)
                {
                    // A raw axis reading is expected in 20..235. Readings outside that range are
                    // only traced.
                    if (joystickvalues[i] < 20 || joystickvalues[i] > 235)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "joystickvalues[{0}] = {1,3}: out of range ([{2}, {3}])", i, joystickvalues[i], 20, 235));
                    }
                }
            }
        }

        /// <summary>
        /// Get the calculated values from JoystickValues array between -1 and 1 corresponding to hardware max and min values.
        /// Set also button state if changed.
        /// A button state is only published after it was read twice in a row.
        /// </summary>
        /// <param name="j0right">analog value joystick 0 right/left (-1...1) with (-1) = full left position</param>
        /// <param name="j0up">analog value joystick 0 up/down (-1...1) with (-1) = full down position</param>
        /// <param name="j1right">analog value joystick 1 right/left (-1...1) with (-1) = full left position</param>
        /// <param name="j1up">analog value joystick 1 up/down (-1...1) with (-1) = full down position</param>
        public void GetValues(out double j0right, out double j0up, out double j1right, out double j1up)
        {
            if (m_channel != null)
            {
                try
                {
                    // Passing false lets failures reach the catch below, which traces them and
                    // reports all axes as 0.
                    byte[] result = SendCommand(CommandsJoystick.JOYS_GET, false);
                    // Index 5 is the last byte read. A null or short reply zeroes the axes and
                    // leaves the button state untouched.
                    if (result != null && result.Length > 5)
                    {
                        j0right = JoystickValues[0].PressValue2PressValueNormalised(result[2]);
                        j0up = JoystickValues[1].PressValue2PressValueNormalised(result[3]);
                        j1right = JoystickValues[2].PressValue2PressValueNormalised(result[4]);
                        j1up = JoystickValues[3].PressValue2PressValueNormalised(result[5]);

                        // Each joystick reports one button code, so at most one bit per joystick
                        // is set. Codes other than 1..6 mean no button.
                        JoystickButtons buttonState = 0;
                        // buttonstate for joystick 0
                        switch (result[0])
                        {
                            case 1:
                                // Code 1 on joystick 0 maps to Test or AddPoint, depending on the
                                // MapJoystickButtonAToTest setting read on every poll.
                                Properties.Settings settings = Properties.Settings.Default;
                                if (settings.MapJoystickButtonAToTest)
                                {
                                    buttonState |= JoystickButtons.Button0Test;
                                }
                                else
                                {
                                    buttonState |= JoystickButtons.Button0AddPoint;
                                }
                                break;

                            case 2:
                                buttonState |= JoystickButtons.Button0;
                                break;

                            case 3:
                                buttonState |= JoystickButtons.Button1;
                                break;

                            case 4:
                                buttonState |= JoystickButtons.Button2;
                                break;

                            case 5:
                                buttonState |= JoystickButtons.Button3;
                                break;

                            case 6:
                                buttonState |= JoystickButtons.Button4;
                                break;

                            default:
                                break;
                        }

                        // buttonstate for joystick 1
                        switch (result[1])
                        {
                            // Code 1 on joystick 1 maps to Button0Test whatever that setting is.
                            case 1:
                                buttonState |= JoystickButtons.Button0Test;
                                break;

                            case 2:
                                buttonState |= JoystickButtons.Button10;
                                break;

                            case 3:
                                buttonState |= JoystickButtons.Button11;
                                break;

                            case 4:
                                buttonState |= JoystickButtons.Button12;
                                break;

                            case 5:
                                buttonState |= JoystickButtons.Button13;
                                break;

                            case 6:
                                buttonState |= JoystickButtons.Button14;
                                break;

                            default:
                                break;
                        }

                        // The readings A, A publish A on the second read. The readings A, B, A
                        // publish nothing, because each differing read only replaces the stored
                        // one until a repeat arrives.
                        if (_previousButtonState == buttonState)
                        {
                            ButtonState = buttonState; // only if sent two times
                        }
                        else
                        {
                            _previousButtonState = buttonState;
                        }
                    }
                    else
                    {
                        j0right = j0up = j1right = j1up = 0.0;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(Utils.DescribeException(ex));
                    // Axes fall back to 0, the centre position, and the button state is left
                    // unchanged.
                    j0right = j0up = j1right = j1up = 0;
                }
            }
            else
            {
                Trace.WriteLine("invalid channel");
                // Without a channel nothing is sent, and all axes report centre.
                j0right = j0up = j1right = j1up = 0.0;
            }
        }

        /// <summary>
        /// cmd byte with byte[0] between 0, 10, 20, ... data length
        /// get commandname by calling ToString
        /// </summary>
        /// <param name="cmd">byte declaration for command result or get calculated values from Joystick commands</param>
        private byte[] SendCommand(CommandsJoystick cmd, bool ignoreExceptions = true)
        {
            // The command name passed along is the enum member's name, e.g. "JOYS_GET".
            return SendCommandGetAnswer((byte)cmd, cmd.ToString(), ignoreExceptions);
        }
        #region implemets Iinput


        /// <summary>
        /// Further description of the InputDevice
        /// </summary>
        public string Description
        {
            get { return "WELRORA joystick"; }
        }

        /// <summary>
        /// refreshed by a timer process with changed button state
        /// </summary>
        public event EventHandler<ButtonPressedEventArgs> ButtonPressed;


        /// <summary>
        /// invokes the event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnButtonPressed(ButtonPressedEventArgs e)
        {
            // As with PropertyChanged, the local copy keeps an unsubscribe between the check and
            // the call harmless.
            EventHandler<ButtonPressedEventArgs> handler = ButtonPressed;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// Vibrate
        /// </summary>
        public void Vibrate()
        {
        }
        #endregion

        /// <summary>
        /// Invoke propertiychanged
        /// </summary>
        /// <param name="name">propertyname</param>
        protected virtual void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Occures when a property chaned
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
#pragma warning restore 612, 618
}
