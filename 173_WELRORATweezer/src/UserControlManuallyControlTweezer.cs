/*
 * Provides a WPF panel for driving one tweezer device by hand and for inspecting its internals.
 * The three-argument constructor binds the panel to a Tweezer, fills a list of sample targets and
 * wires the keyboard, Loaded and Unloaded handlers. Loaded starts a thread-pool timer that polls
 * device state and port bytes every half second, plus a one-off background read of the cache and,
 * at development level, the PID settings. Unloaded stops polling, clears the duration-test flag
 * and releases the timer. Button handlers log the operator action and forward one command to the
 * Tweezer, with long operations on background tasks and device errors handed to the Utils
 * exception handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces.front_end;
using WELRORA.FrontEnd;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using WELRORA.CommunicationsManaged;
using WELRORA.UtilsManaged45;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Interaction logic for UserControlManuallyControlTweezer.xaml
    /// </summary>
    internal partial class UserControlManuallyControlTweezer : UserControl, WELRORA.SigmaInterfaces.INameProvider, INotifyPropertyChanged
    {
        #region these only work when the keyboard is used
        /// <summary>
        /// to open (touch and hold while this key is active)
        /// </summary>
        const Key openKey = Key.Oem4;
        /// <summary>
        /// to close (touch and hold while this key is active)
        /// </summary>
        const Key closeKey = Key.Oem6;
        #endregion

        /// <summary>
        /// Thread-pool timer created on the first Loaded, then disposed and set to null on
        /// Unloaded, so a later Loaded creates a fresh one. Its callback runs off the UI thread.
        /// </summary>
        Timer updateTimer;
        /// <summary>
        /// Guards the timer callback: while one poll is still running, further ticks are skipped
        /// instead of overlapping. A slow device read therefore lowers the effective poll rate
        /// below the 0.5 s period rather than stacking calls.
        /// </summary>
        bool updateInProgress;

        #region "properties for binding"
        /// <summary>
        /// Sensor machine parameters created in the constructor and handed only to the front-end
        /// editor opened by btnControlFE_Click.
        /// </summary>
        IMachineParametersSensors machineParameters;
        private Tweezer _tweezer = null;
        /// <summary>
        /// The device this panel drives, set once by the three-argument constructor. Many handlers
        /// and the forwarding properties DefaultCloseForce, OpeningDistance and ClosingDistance
        /// dereference it, so they depend on that constructor having run rather than the
        /// parameterless one alone.
        /// </summary>
        public Tweezer Tweezer
        {
            get { return _tweezer; }
            private set
            {
                if (_tweezer != value)
                {
                    _tweezer = value;
                    this.OnPropertyChanged("Tweezer");
                }
            }
        }
        private bool _serviceMode = false;
        /// <summary>
        /// True only when the constructor received TweezerServiceLevel.Development; the same level
        /// also decides whether the Loaded handler reads port and PID values.
        /// </summary>
        public bool ServiceMode { get { return _serviceMode; } private set { if (_serviceMode != value) { _serviceMode = value; OnPropertyChanged("ServiceMode"); } } }
        private bool _calibrateTipsOnly = false;
        /// <summary>
        /// Forced false in service mode, otherwise taken from the constructor argument.
        /// </summary>
        public bool CalibrateTipsOnly { get { return _calibrateTipsOnly; } private set { if (_calibrateTipsOnly != value) { _calibrateTipsOnly = value; OnPropertyChanged("CalibrateTipsOnly"); } } }
        private bool _continuouslyUpdate = false;
        /// <summary>
        /// Gate for the timer callback: the timer keeps ticking, but polls run only while this is
        /// true. Loaded sets it and Unloaded clears it. The callback also clears it after any
        /// failed poll, so polling stays off until something sets it again.
        /// </summary>
        public bool ContinuouslyUpdate { get { return _continuouslyUpdate; } set { if (_continuouslyUpdate != value) { _continuouslyUpdate = value; OnPropertyChanged("ContinuouslyUpdate"); } } }

        /// <summary>
        /// Raw byte of port A; each PortIO_Axx property below tests one bit with the mask in its
        /// name. For example 0x29 has bits 0x01, 0x08 and 0x20 set, so PortIO_A01, PortIO_A08 and
        /// PortIO_A20 read true and the other five read false. Ports B to E follow the same
        /// pattern.
        /// </summary>
        private byte _portIO_A = 0;
        public bool PortIO_A01 { get { return (_portIO_A & 0x01) == 0x01; } }
        public bool PortIO_A02 { get { return (_portIO_A & 0x02) == 0x02; } }
        public bool PortIO_A04 { get { return (_portIO_A & 0x04) == 0x04; } }
        public bool PortIO_A08 { get { return (_portIO_A & 0x08) == 0x08; } }
        public bool PortIO_A10 { get { return (_portIO_A & 0x10) == 0x10; } }
        public bool PortIO_A20 { get { return (_portIO_A & 0x20) == 0x20; } }
        public bool PortIO_A40 { get { return (_portIO_A & 0x40) == 0x40; } }
        public bool PortIO_A80 { get { return (_portIO_A & 0x80) == 0x80; } }
        private byte _portIO_B = 0;
        public bool PortIO_B01 { get { return (_portIO_B & 0x01) == 0x01; } }
        public bool PortIO_B02 { get { return (_portIO_B & 0x02) == 0x02; } }
        public bool PortIO_B04 { get { return (_portIO_B & 0x04) == 0x04; } }
        public bool PortIO_B08 { get { return (_portIO_B & 0x08) == 0x08; } }
        public bool PortIO_B10 { get { return (_portIO_B & 0x10) == 0x10; } }
        public bool PortIO_B20 { get { return (_portIO_B & 0x20) == 0x20; } }
        public bool PortIO_B40 { get { return (_portIO_B & 0x40) == 0x40; } }
        public bool PortIO_B80 { get { return (_portIO_B & 0x80) == 0x80; } }
        private byte _portIO_C = 0;
        public bool PortIO_C01 { get { return (_portIO_C & 0x01) == 0x01; } }
        public bool PortIO_C02 { get { return (_portIO_C & 0x02) == 0x02; } }
        public bool PortIO_C04 { get { return (_portIO_C & 0x04) == 0x04; } }
        public bool PortIO_C08 { get { return (_portIO_C & 0x08) == 0x08; } }
        public bool PortIO_C10 { get { return (_portIO_C & 0x10) == 0x10; } }
        public bool PortIO_C20 { get { return (_portIO_C & 0x20) == 0x20; } }
        public bool PortIO_C40 { get { return (_portIO_C & 0x40) == 0x40; } }
        public bool PortIO_C80 { get { return (_portIO_C & 0x80) == 0x80; } }
        private byte _portIO_D = 0;
        public bool PortIO_D01 { get { return (_portIO_D & 0x01) == 0x01; } }
        public bool PortIO_D02 { get { return (_portIO_D & 0x02) == 0x02; } }
        public bool PortIO_D04 { get { return (_portIO_D & 0x04) == 0x04; } }
        public bool PortIO_D08 { get { return (_portIO_D & 0x08) == 0x08; } }
        public bool PortIO_D10 { get { return (_portIO_D & 0x10) == 0x10; } }
        public bool PortIO_D20 { get { return (_portIO_D & 0x20) == 0x20; } }
        public bool PortIO_D40 { get { return (_portIO_D & 0x40) == 0x40; } }
        public bool PortIO_D80 { get { return (_portIO_D & 0x80) == 0x80; } }
        private byte _portIO_E = 0;
        public bool PortIO_E01 { get { return (_portIO_E & 0x01) == 0x01; } }
        public bool PortIO_E02 { get { return (_portIO_E & 0x02) == 0x02; } }
        public bool PortIO_E04 { get { return (_portIO_E & 0x04) == 0x04; } }
        public bool PortIO_E08 { get { return (_portIO_E & 0x08) == 0x08; } }
        public bool PortIO_E10 { get { return (_portIO_E & 0x10) == 0x10; } }
        public bool PortIO_E20 { get { return (_portIO_E & 0x20) == 0x20; } }
        public bool PortIO_E40 { get { return (_portIO_E & 0x40) == 0x40; } }
        public bool PortIO_E80 { get { return (_portIO_E & 0x80) == 0x80; } }

        /// <summary>
        /// Setting a new byte raises a change for the byte and for all eight bit properties. The
        /// bit properties have no setters of their own, so without this their bindings would keep
        /// stale values. An equal byte raises nothing. Values arrive from SafeGetPortIO or bindings
        /// and are written back by btnSetPortIO_Click.
        /// </summary>
        public byte PortIO_A
        {
            get { return _portIO_A; }
            set
            {
                if (_portIO_A != value)
                {
                    _portIO_A = value;
                    OnPropertyChanged("PortIO_A");
                    OnPropertyChanged("PortIO_A01");
                    OnPropertyChanged("PortIO_A02");
                    OnPropertyChanged("PortIO_A04");
                    OnPropertyChanged("PortIO_A08");
                    OnPropertyChanged("PortIO_A10");
                    OnPropertyChanged("PortIO_A20");
                    OnPropertyChanged("PortIO_A40");
                    OnPropertyChanged("PortIO_A80");
                }
            }
        }
        public byte PortIO_B
        {
            get { return _portIO_B; }
            set
            {
                if (_portIO_B != value)
                {
                    _portIO_B = value;
                    OnPropertyChanged("PortIO_B");
                    OnPropertyChanged("PortIO_B01");
                    OnPropertyChanged("PortIO_B02");
                    OnPropertyChanged("PortIO_B04");
                    OnPropertyChanged("PortIO_B08");
                    OnPropertyChanged("PortIO_B10");
                    OnPropertyChanged("PortIO_B20");
                    OnPropertyChanged("PortIO_B40");
                    OnPropertyChanged("PortIO_B80");
                }
            }
        }
        public byte PortIO_C
        {
            get { return _portIO_C; }
            set
            {
                if (_portIO_C != value)
                {
                    _portIO_C = value;
                    OnPropertyChanged("PortIO_C");
                    OnPropertyChanged("PortIO_C01");
                    OnPropertyChanged("PortIO_C02");
                    OnPropertyChanged("PortIO_C04");
                    OnPropertyChanged("PortIO_C08");
                    OnPropertyChanged("PortIO_C10");
                    OnPropertyChanged("PortIO_C20");
                    OnPropertyChanged("PortIO_C40");
                    OnPropertyChanged("PortIO_C80");
                }
            }
        }
        public byte PortIO_D
        {
            get { return _portIO_D; }
            set
            {
                if (_portIO_D != value)
                {
                    _portIO_D = value;
                    OnPropertyChanged("PortIO_D");
                    OnPropertyChanged("PortIO_D01");
                    OnPropertyChanged("PortIO_D02");
                    OnPropertyChanged("PortIO_D04");
                    OnPropertyChanged("PortIO_D08");
                    OnPropertyChanged("PortIO_D10");
                    OnPropertyChanged("PortIO_D20");
                    OnPropertyChanged("PortIO_D40");
                    OnPropertyChanged("PortIO_D80");
                }
            }
        }
        public byte PortIO_E
        {
            get { return _portIO_E; }
            set
            {
                if (_portIO_E != value)
                {
                    _portIO_E = value;
                    OnPropertyChanged("PortIO_E");
                    OnPropertyChanged("PortIO_E01");
                    OnPropertyChanged("PortIO_E02");
                    OnPropertyChanged("PortIO_E04");
                    OnPropertyChanged("PortIO_E08");
                    OnPropertyChanged("PortIO_E10");
                    OnPropertyChanged("PortIO_E20");
                    OnPropertyChanged("PortIO_E40");
                    OnPropertyChanged("PortIO_E80");
                }
            }
        }

        /// <summary>
        /// Local copy of the force PID gain and window. SafeGetForcePid fills it and
        /// btnSetForcePid_Click sends it back as it stands, so edits reach the device only through
        /// that button.
        /// </summary>
        private double _force_Kp;
        private byte _force_WindowInADCounts;
        /// <summary>
        /// high when clamping (closing in), low when unclamping (opening)
        /// </summary>
        public double Force_Kp { get { return _force_Kp; } set { if (_force_Kp != value) { _force_Kp = value; OnPropertyChanged("Force_Kp"); } } }
        public byte Force_WindowInADCounts { get { return _force_WindowInADCounts; } set { if (_force_WindowInADCounts != value) { _force_WindowInADCounts = value; OnPropertyChanged("Force_WindowInADCounts"); } } }

        /// <summary>
        /// Local copy of the position PID settings, read by SafeGetPositionPid and written by
        /// btnSetPositionPid_Click, with the same read, edit and send cycle as the force PID.
        /// </summary>
        private double _position_Kp = 0;
        private byte _position_WindowInADCounts = 0;
        /// <summary>
        /// high when clamping/closing in, low when unclamping/opening
        /// </summary>
        public double Position_Kp { get { return _position_Kp; } set { if (_position_Kp != value) { _position_Kp = value; OnPropertyChanged("Position_Kp"); } } }
        public byte Position_WindowInADCounts { get { return _position_WindowInADCounts; } set { if (_position_WindowInADCounts != value) { _position_WindowInADCounts = value; OnPropertyChanged("Position_WindowInADCounts"); } } }

        /// <summary>
        /// The four encoder-time values are the first four entries of the converted sandpaper data
        /// in SafeGetCache, taken in order 0 to 3.
        /// </summary>
        private double _encoderTime0;
        public double EncoderTime0 { get { return _encoderTime0; } private set { if (_encoderTime0 != value) { _encoderTime0 = value; OnPropertyChanged("EncoderTime0"); } } }
        private double _encoderTime1;
        public double EncoderTime1 { get { return _encoderTime1; } private set { if (_encoderTime1 != value) { _encoderTime1 = value; OnPropertyChanged("EncoderTime1"); } } }
        private double _encoderTime2;
        public double EncoderTime2 { get { return _encoderTime2; } private set { if (_encoderTime2 != value) { _encoderTime2 = value; OnPropertyChanged("EncoderTime2"); } } }
        private double _encoderTime3;
        public double EncoderTime3 { get { return _encoderTime3; } private set { if (_encoderTime3 != value) { _encoderTime3 = value; OnPropertyChanged("EncoderTime3"); } } }
        /// <summary>
        /// Idle time as reported by GetCache, copied unchanged.
        /// </summary>
        private int _idleTimeInMinutes;
        public int IdleTimeInMinutes { get { return _idleTimeInMinutes; } private set { if (_idleTimeInMinutes != value) { _idleTimeInMinutes = value; OnPropertyChanged("IdleTimeInMinutes"); } } }

        /// <summary>
        /// These three forward straight to the tweezer object rather than to a field of this panel.
        /// A change made here therefore alters the tweezer's own setting, which the open, close and
        /// toggle handlers later pass back in. The comparison avoids a notification when the value
        /// is unchanged.
        /// </summary>
        public double DefaultCloseForce { get { return _tweezer.DefaultCloseForce; } set { if (_tweezer.DefaultCloseForce != value) { _tweezer.DefaultCloseForce = value; OnPropertyChanged("DefaultCloseForce"); } } }
        public double OpeningDistance { get { return _tweezer.OpeningDistance; } set { if (_tweezer.OpeningDistance != value) { _tweezer.OpeningDistance = value; OnPropertyChanged("OpeningDistance"); } } }
        public double ClosingDistance { get { return _tweezer.ClosingDistance; } set { if (_tweezer.ClosingDistance != value) { _tweezer.ClosingDistance = value; OnPropertyChanged("ClosingDistance"); } } }

        /// <summary>
        /// OpenMaximally and CloseMaximally start true from the constructor and are passed to
        /// OpenTweezer, CloseTweezer and ToggleTweezer together with the distances.
        /// </summary>
        private bool _openMaximally = false;
        public bool OpenMaximally { get { return _openMaximally; } set { if (_openMaximally != value) { _openMaximally = value; OnPropertyChanged("OpenMaximally"); } } }
        private bool _closeMaximally = false;
        public bool CloseMaximally { get { return _closeMaximally; } set { if (_closeMaximally != value) { _closeMaximally = value; OnPropertyChanged("CloseMaximally"); } } }

        /// <summary>
        /// Upper force passed to the closing step of the tip-change calibration. The default 30.0
        /// applies unless a binding changes it, and setting it raises no change notification.
        /// </summary>
        public double MaxForceWhileCalibrating { get; set; } = 30.0;
        #endregion

        /// <summary>
        /// empty ctor for WPF designer, tell the compiler that the designer is calling it
        /// </summary>
        public UserControlManuallyControlTweezer()
        {
            // Loads the XAML so the named elements used by the other constructor and the handlers
            // exist.
            this.InitializeComponent();
        }
        /// <summary>
        /// The working constructor; chaining to the parameterless one first guarantees the XAML
        /// elements exist before they receive DataContext and content below.
        /// </summary>
        public UserControlManuallyControlTweezer(Tweezer tweezer, TweezerServiceLevel level, bool calibrateTipsOnly)
            : this()
        {
            Utils45.GetNameOfCallingFunction();
            //initial settings
            this.OpenMaximally = true;
            this.CloseMaximally = true;

            //initialize
            this.Tweezer = tweezer;
            this.ServiceMode = level == TweezerServiceLevel.Development;
            if (this.ServiceMode)
            {
                this.CalibrateTipsOnly = false;
            }
            else
            {
                this.CalibrateTipsOnly = calibrateTipsOnly;
            }
            this.machineParameters = new MachineParametersSensors();
            // The tip view and the manual buttons bind directly to the tweezer, while the rest of
            // the panel binds to this control and its forwarding properties.
            this.uiElementTweezerTip.DataContext = tweezer;
            this.containerManualControlButtons.DataContext = tweezer;
            this.DataContext = this;
            // Passes null to GetUIElementLight and shows the returned element in the placeholder.
            this.placeHolderLight.Content = tweezer.GetUIElementLight(null);
            // Four preset targets for the combo box. Selecting one only copies its numbers into
            // the text boxes (see cmbSampleTargets_SelectionChanged). The partly closed presets
            // derive their positions from PARM_SET_ENCODER_MAX; the third, for example, uses
            // PARM_SET_ENCODER_MAX minus 1000, cast back to short.
            cmbSampleTargets.ItemsSource = new SampleTargetHelper[]
            {
                new SampleTargetHelper(){PositionInCounts=TweezerInterface.PARM_SET_ENCODER_MAX, ForceThresholdInAdCounts=0, ForceInAdCounts=300, Description="Fully Closed, 20 [N]"},
                new SampleTargetHelper(){PositionInCounts=0, ForceThresholdInAdCounts=1023, ForceInAdCounts=0, Description="Fully Opened"},
                new SampleTargetHelper(){PositionInCounts=(short)(TweezerInterface.PARM_SET_ENCODER_MAX-1000), ForceThresholdInAdCounts=300, ForceInAdCounts=300, Description="Open ? [µm] (20 [N])"},
                new SampleTargetHelper(){PositionInCounts=(short)(TweezerInterface.PARM_SET_ENCODER_MAX-40), ForceThresholdInAdCounts=120, ForceInAdCounts=120, Description="Close ? [µm], 2 [N]"}
            };

            //keyboard as alternative to holding open/close buttons
            KeyDown += (s, e) =>
            {
                // Holding closeKey or openKey starts continuous motion. Keyboard auto-repeat can
                // raise KeyDown again while the key is held, and each repeat resends the command.
                // Motion ends at KeyUp. Oem4 and Oem6 are the Key enum values also named
                // OemOpenBrackets and OemCloseBrackets.
                if (e.Key == closeKey)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), e.Key));
                    this.SafeCloseTillStopped();
                }
                else if (e.Key == openKey)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), e.Key));
                    this.SafeOpenTillStopped();
                }
            };
            // Releasing either key sends Stop, regardless of which key started the motion; Stop
            // runs here on the UI thread.
            KeyUp += (s, e) =>
            {
                try
                {
                    if (e.Key == closeKey || e.Key == openKey)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), e.Key));
                        tweezer.Stop();
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            // Loaded and Unloaded pair up: Loaded subscribes to the tweezer and starts polling,
            // and Unloaded reverses both. A control that is unloaded and loaded again goes through
            // the whole setup again.
            Loaded += (s, e) =>
            {
                try
                {
                    // Subscribed here rather than in the constructor so that Unloaded can remove
                    // the handler and the tweezer's event stops referencing a removed panel.
                    tweezer.PropertyChanged += this.tweezer_PropertyChanged;
                    //initialize update timer
                    if (updateTimer == null)
                    {
                        // Created without a schedule; Change below arms it. The null check keeps a
                        // repeated Loaded from creating a second timer.
                        updateTimer = new Timer(
                            (o) =>
                            {
                                // The callback runs on a thread-pool thread, so the device reads
                                // and the property updates they trigger happen off the UI thread.
                                if (ContinuouslyUpdate && !updateInProgress)
                                {
                                    //this may occur less frequently than the timer
                                    updateInProgress = true;
                                    //Display only details required for sampling
                                    try
                                    {
                                        // Polls state first, then port bytes. If UpdateStateOnce
                                        // throws, the port read is skipped for that tick.
                                        this.UpdateStateOnce();
                                        this.SafeGetPortIO();
                                    }
                                    catch (DisposingException dex)
                                    {
                                        //dispose exceptions can be ignored
                                        Utils.HandleExpectedException(dex, true);
                                        // Any failure turns continuous updating off, so a
                                        // disconnected or disposed device does not raise an error
                                        // every half second. updateInProgress is still reset below
                                        // because neither catch rethrows.
                                        this.ContinuouslyUpdate = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        Utils.HandleException(ex);
                                        this.ContinuouslyUpdate = false;
                                    }
                                    updateInProgress = false;
                                }
                            });
                    }
                    //update continuosly
                    this.updateTimer.Change(TimeSpan.FromSeconds(1.0), TimeSpan.FromSeconds(0.5));
                    // The timer was armed just above with a first tick after 1 s and then every
                    // 0.5 s; polls actually run only once this flag is true.
                    this.ContinuouslyUpdate = true;
                    //request the PID settings
                    Task.Factory.StartNew(() =>
                    {
                        // One-off background read after a 1 s delay. It reads the cache at every
                        // level, and the port bytes and both PID settings only at development
                        // level. It runs alongside the timer, whose first tick also comes after
                        // about 1 s.
                        Utils45.LogStartBackgroundTask(this, "Get cache, portIO, force PID, position PID");
                        try
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(1.0));
                            this.SafeGetCache();
                            if (level == TweezerServiceLevel.Development)
                            {
                                this.SafeGetPortIO();
                                this.SafeGetForcePid();
                                this.SafeGetPositionPid();
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            Unloaded += (s, e) =>
            {
                // Clearing durationtestActive ends a running duration test at its next step check.
                // Clearing ContinuouslyUpdate makes any remaining tick skip its poll before the
                // timer is disposed.
                durationtestActive = false;
                this.ContinuouslyUpdate = false;
                try
                {
                    //unsubscribe from the tweezer
                    tweezer.PropertyChanged -= this.tweezer_PropertyChanged;
                    //terminate the update task
                    if (updateTimer != null)
                    {
                        // Disposing and nulling the timer lets the next Loaded build a new one
                        // through the null check.
                        updateTimer.Dispose();
                        updateTimer = null;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        /// <summary>
        /// Re-raises two tweezer change notifications under the same names on this control, so
        /// bindings made against this control see them. All other tweezer changes are ignored here.
        /// </summary>
        private void tweezer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TaughtOpeningDistance")
            {
                this.OnPropertyChanged("TaughtOpeningDistance");
            }
            else if (e.PropertyName == "TeachOpenPosition")
            {
                this.OnPropertyChanged("TeachOpenPosition");
            }
        }

        /// <summary>
        /// Refreshes the tweezer's current values and then its status. The timer calls it on a pool
        /// thread and btnUpdateStateOnce_Click calls it on the UI thread.
        /// </summary>
        private void UpdateStateOnce()
        {
            this.Tweezer.UpdateCurrent();
            this.Tweezer.UpdateStatus();
        }

        #region wpf specifics
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name when a caller omits it, but the setters in this class
        /// all pass explicit names. The null-conditional invoke does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// Both forward unchanged to the tweezer.
        /// </summary>
        public string DeletePattern { get { return Tweezer.DeletePattern; } }
        public string SuggestFilename() { return Tweezer.SuggestFilename(); }

        #region Safe Calls to methods
        /// <summary>
        /// Asks for confirmation with No as the default button, so dismissing the box returns
        /// without touching the device. Only a Yes starts the test on a background task. An
        /// ApplicationException from the test is wrapped in an EepromException naming the bank
        /// before it is reported.
        /// </summary>
        private void SafeTestMemoryBank(int bank, string functionName)
        {
            if (System.Windows.MessageBoxResult.Yes != UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(System.Windows.Window.GetWindow(this), string.Format("This will destroy the data in memory bank {0}. Proceed?", bank), "Test memory bank", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No))
            {
                return;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask(this, "TestMemoryBank");
                    this.Tweezer.TestMemoryBank(bank);
                }
                catch (ApplicationException aex)
                {
                    Utils.HandleException(new EepromException(string.Format("Error while testing memory bank {0}", bank), aex));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }
        /// <summary>
        /// Fire-and-forget state change: the caller returns at once and errors appear only through
        /// HandleException. An ApplicationException is wrapped in an EepromException that names the
        /// requested state.
        /// </summary>
        private void SafeSetState(TypeDeviceState deviceState, string functionName)
        {
            Task.Factory.StartNew(() =>
           {
               try
               {
                   Utils45.LogStartBackgroundTask(this, "Set status");
                   this.Tweezer.SetStatus(deviceState);
               }
               catch (ApplicationException aex)
               {
                   Utils.HandleException(new EepromException(string.Format("Error while setting state {0}", deviceState), aex));
               }
               catch (Exception ex)
               {
                   Utils.HandleException(ex);
               }
           });
        }
        /// <summary>
        /// Called from the Loaded background task and from btnGetCache_Click on the UI thread. Any
        /// error, including a data array that is too short, is reported instead of thrown.
        /// </summary>
        private void SafeGetCache()
        {
            try
            {
                TypeADChannel channel;
                sbyte velocity;//signed
                byte encoder;
                ushort time;
                ushort[] sandpaperData;
                this.Tweezer.GetCache(out channel, out velocity, out encoder, out time, out sandpaperData, out var idleTimeInMinutes);

                // The raw sandpaper data passes through array2percentages and then Swap2BitGray,
                // and the first four results become EncoderTime0 to EncoderTime3. With fewer than
                // four values, indexing past the end throws part way through. The EncoderTime
                // values already assigned keep their new values and the rest stay unchanged.
                var convertedValues = TweezerInADCounts.Swap2BitGray(TweezerInADCounts.array2percentages(sandpaperData));
                var valueIndex = 0;
                this.EncoderTime0 = convertedValues[valueIndex++];
                this.EncoderTime1 = convertedValues[valueIndex++];
                this.EncoderTime2 = convertedValues[valueIndex++];
                this.EncoderTime3 = convertedValues[valueIndex++];
                this.IdleTimeInMinutes = idleTimeInMinutes;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void SafeGetPortIO()
        {
            try
            {
                // Reads all five ports in one call and stores them through the PortIO setters, so
                // bit bindings refresh only for bytes that changed.
                this.Tweezer.GetPortIO(out byte portIO_A, out byte portIO_B, out byte portIO_C, out byte portIO_D, out byte portIO_E);
                this.PortIO_A = portIO_A;
                this.PortIO_B = portIO_B;
                this.PortIO_C = portIO_C;
                this.PortIO_D = portIO_D;
                this.PortIO_E = portIO_E;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void SafeGetForcePid()
        {
            try
            {
                // Gain and window come back together and are stored through the bindable
                // properties, which notify only on change.
                this.Tweezer.GetPidFrc(out var kP, out var windowInADCounts);
                this.Force_Kp = kP;
                this.Force_WindowInADCounts = windowInADCounts;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void SafeGetPositionPid()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                // Same pattern as SafeGetForcePid, with an extra function-call log entry.
                this.Tweezer.GetPidPos(out var kP, out var windowInADCounts);
                this.Position_Kp = kP;
                this.Position_WindowInADCounts = windowInADCounts;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        #endregion

        /// <summary>
        /// Open, close and toggle run on LongRunning tasks, which get their own thread rather than
        /// a pool thread, so the UI stays responsive while the device moves. The flags and
        /// distances are read when the task body runs, not when the button is clicked.
        /// </summary>
        private void btnOpenTweezer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask("Open tweezer");
                try
                {
                    Tweezer.OpenTweezer(OpenMaximally, OpeningDistance);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        private void btnCloseTweezer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask("Close tweezer");
                try
                {
                    Tweezer.CloseTweezer(CloseMaximally, DefaultCloseForce, ClosingDistance);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        private void btnToggleTweezer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask("Toggle tweezer");
                try
                {
                    // Passes both the open and the close parameters; ToggleTweezer decides which
                    // set applies.
                    Tweezer.ToggleTweezer(OpenMaximally, OpeningDistance, CloseMaximally, DefaultCloseForce, ClosingDistance);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        /// <summary>
        /// Unlike the movement buttons, Stop is sent synchronously on the UI thread.
        /// </summary>
        private void btnStopTweezer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Tweezer.Stop();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// short.Parse throws on empty or non-numeric text and on values outside -32768 to 32767.
        /// The exception is then reported and no target is sent. One bad box blocks all three
        /// values.
        /// </summary>
        private void btnSetTargetInADCounts_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var position = short.Parse(tbPositionInCounts.Text);
                var forceThreshold = short.Parse(tbForceThresholdInADCounts.Text);
                var force = short.Parse(tbForceInADCounts.Text);
                Tweezer.SetTargetInADCountsAndWakeUp(position, forceThreshold, force);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnUpdateStateOnce_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                UpdateStateOnce();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnGetSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // All eleven outputs are discarded here.
                Tweezer.GetSettingsWrapped(out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnGetTarget_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.Tweezer.UpdateTarget();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnGetCache_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeGetCache();
        }
        /// <summary>
        /// Opens a modal editor for the tweezer's ADC front end. It receives the default front-end
        /// EEPROM from GetDefaultADCFrontEndEeprom, the tweezer in five parameter slots, the sensor
        /// parameters and the reference voltages set below. ShowDialog blocks until the window
        /// closes, after which the editor is disposed if it implements IDisposable.
        /// </summary>
        private void btnControlFE_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var frontEndEeprom = this.Tweezer.FrontEndEeprom;

                //properties of the power supply which supplies the adc for scaling measurement values
                var properties = new FrontEndEditorParameters()
                {
                    VzeroLoadSollwert = 0.5,
                    VfullLoadSollwertPos = 1.5,
                };

                //window that controls the frontend parameters and communicates them to the tweezer
                var uiElement = frontEndEeprom.GetUIElementADCFrontEnd(Tweezer.GetDefaultADCFrontEndEeprom(4.096), Tweezer, Tweezer, Tweezer, Tweezer, Tweezer, this.machineParameters, properties);

                Utils.GetSimpleWindowClose(string.Format("Frontend of tweezer '{0}', serial number '{1}'", this.Tweezer.Name, this.Tweezer.SerialNumber), uiElement, System.Windows.Window.GetWindow(this)).ShowDialog();
                Utils.SafeDispose(uiElement as IDisposable);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnGetPortIO_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            SafeGetPortIO();
        }
        /// <summary>
        /// Writes back the five bytes this panel currently holds, whatever was last read or edited.
        /// The bit properties are read-only, so edits go through the byte properties.
        /// </summary>
        private void btnSetPortIO_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Tweezer.SetPortIO(PortIO_A, PortIO_B, PortIO_C, PortIO_D, PortIO_E);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnGetForcePid_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            SafeGetForcePid();
        }
        /// <summary>
        /// Sends the local values as they stand. If SafeGetForcePid has never run, which is the
        /// case below development level unless the get button was used, these are still 0.
        /// </summary>
        private void btnSetForcePid_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Tweezer.SetPidFrc(Force_Kp, Force_WindowInADCounts);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnGetPositionPid_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            SafeGetPositionPid();
        }
        /// <summary>
        /// Same as the force PID button, with the position values.
        /// </summary>
        private void btnSetPositionPid_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Tweezer.SetPidPos(Position_Kp, Position_WindowInADCounts);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Tests banks 0, 1 and 2 in order on one background task. The loop sits inside the try, so
        /// the first failing bank stops the remaining ones.
        /// </summary>
        private void btnTestAllMemoryBanks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            if (System.Windows.MessageBoxResult.Yes != UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(System.Windows.Window.GetWindow(this), "This will overwrite all memory banks. Proceed?", "Test memory bank", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No))
            {
                return;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask(this, "TestMemoryBanks");
                    for (var bank = 0; bank < 3; bank++)
                    {
                        this.Tweezer.TestMemoryBank(bank);
                    }
                }
                catch (ApplicationException aex)
                {
                    Utils.HandleException(new EepromException("Error while testing memory banks", aex));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }
        /// <summary>
        /// The three bank buttons differ only in the bank number passed on.
        /// </summary>
        private void btnTestMemoryBank0_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeTestMemoryBank(0, Utils45.GetNameOfCallingFunction());
        }
        private void btnTestMemoryBank1_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeTestMemoryBank(1, Utils45.GetNameOfCallingFunction());
        }
        private void btnTestMemoryBank2_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeTestMemoryBank(2, Utils45.GetNameOfCallingFunction());
        }
        /// <summary>
        /// Each state button passes a different TypeDeviceState to SafeSetState and returns
        /// immediately.
        /// </summary>
        private void btnSetStateDeviceInit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.DEVICE_INIT, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStateDeviceLoad_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.DEVICE_LOAD, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStateDeviceContinue_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.DEVICE_CONTINUE, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStateDeviceIdle_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.DEVICE_IDLE, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStatePgaInit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.PGA_INIT, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStatePwrInit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.PWR_INIT, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStatePwrSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.PWR_SAVE, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStateRefInit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.REF_INIT, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStateConInit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.CON_INIT, Utils45.GetNameOfCallingFunction());
        }
        private void btnSetStateConTime_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetState(TypeDeviceState.CON_TIME, Utils45.GetNameOfCallingFunction());
        }
        /// <summary>
        /// A TweezerException thrown by the force check in
        /// OpenTweezerWithAutomaticDistanceCalibration ends up in this catch and is reported.
        /// </summary>
        private void btnChangeTweezerTip_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.OpenTweezerWithAutomaticDistanceCalibration(System.Windows.Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnStore_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Passes both the tweezer and this panel to the storage helper.
                TweezerStorageHelper.StoreTweezerConfiguration(this.Tweezer, this);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Guided tip change. It checks that the detection threshold is below MaxForce and asks for
        /// confirmation. On a background task it then opens fully and asks the operator to swap
        /// tips. It closes while logging force and distance up to MaxForceWhileCalibrating, warns
        /// if the measured force stays below the threshold, and opens fully again. The method
        /// returns once the task is started.
        /// </summary>
        private void OpenTweezerWithAutomaticDistanceCalibration(Window owner)
        {
            var functionName = Utils45.GetNameOfCallingFunction();
            Utils.LogFunctionCall(this, functionName);

            // Precondition checked before any dialog or motion. For example, a threshold of 20.0
            // with a MaxForce of 20.0 throws a TweezerException with SevereError severity.
            if (this.Tweezer.ForceThresholdForDetectedTips >= Tweezer.MaxForce)
            {
                throw new TweezerException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The force threshold for detecting a tweezer tip ({0:F1} [N]) >= the tweezer's max force ({1:f1} [N]). Change one of these values", this.Tweezer.ForceThresholdForDetectedTips, this.Tweezer.MaxForce),
                                ApplicationErrors.ForceThresholdForDetectedTipsGreaterThenOrEqualToMaxForce)
                                {
                                    ErrorSeverity = ErrorSeverity.SevereError
                                };
            }
            //confirm
            var result = MessageBox.Show(owner, WELRORA.Tweezer.Resources.About_to_open_the_tweezer_to_facilitate_changing_the_tips, WELRORA.Tweezer.Resources.Title_replace_tips, MessageBoxButton.OKCancel, MessageBoxImage.Information);
            if (result != MessageBoxResult.OK)
            {
                return;
            }
            try
            {
                // The outer try only covers starting the task; everything inside the task reports
                // its own errors.
                Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask("Open tweezer");
                    try
                    {
                        //open
                        this.Tweezer.OpenCompletelyAndWait();
                        //dialog
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Dispatcher.Invoke blocks the background thread until the operator
                            // answers. The answer is written into the captured result variable
                            // that is read just after.
                            result = MessageBox.Show(owner, WELRORA.Tweezer.Resources.Please_change_the_tips_etc, WELRORA.Tweezer.Resources.Title_replace_tips, MessageBoxButton.OKCancel, MessageBoxImage.Information);
                        }));
                        // Cancelling here returns with the tweezer left fully open.
                        if (result != MessageBoxResult.OK)
                        {
                            return;
                        }
                        //close
                        Utils.ReportProgress("Closing tweezer for calibration (depends on tweezertip)");
                        // The detection threshold and MaxForceWhileCalibrating are passed to the
                        // logged close; DefaultCloseForce plays no part in this step.
                        this.Tweezer.CloseTweezerWithLoggingOfForceDistanceData(this.Tweezer.ForceThresholdForDetectedTips, MaxForceWhileCalibrating);
                        //examine result
                        this.Tweezer.UpdateCurrent();
                        // A force below the detection threshold after closing is reported to the
                        // operator. The tweezer still reopens in both cases.
                        if (this.Tweezer.Force < this.Tweezer.ForceThresholdForDetectedTips)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                result = MessageBox.Show(owner, WELRORA.Tweezer.Resources.No_force_is_sensed_etc, WELRORA.Tweezer.Resources.Title_replace_tips, MessageBoxButton.OK, MessageBoxImage.Error);
                            }));
                        }
                        //open
                        this.Tweezer.OpenCompletelyAndWait();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Starts open motion with PositionControl(1.0, 0.0) and returns. Motion continues until
        /// Stop is sent from the key-up or mouse-up handler.
        /// </summary>
        private void SafeOpenTillStopped()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this.Tweezer.PositionControl(1.0, 0.0);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Starts close motion limited by DefaultCloseForce, read at call time, and it likewise
        /// runs until Stop.
        /// </summary>
        private void SafeCloseTillStopped()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this.Tweezer.PositionControlWithForceLimit(0.0, this.DefaultCloseForce);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Preview events fire on press, before the button's own click handling, giving
        /// press-and-hold behaviour. Release goes to btnOpenOrClose_PreviewMouseLeftButtonUp.
        /// </summary>
        private void btnOpen_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeOpenTillStopped();
        }
        private void btnClose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeCloseTillStopped();
        }
        /// <summary>
        /// Shared release handler for both buttons. Stop runs on a LongRunning task, and
        /// ConfigureAwait(false) lets the method finish without returning to the UI thread. An
        /// exception from Stop surfaces through the await into the catch.
        /// </summary>
        private async void btnOpenOrClose_PreviewMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    Tweezer.Stop();
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Single-step position changes; the step size is decided by the tweezer.
        /// </summary>
        private void btnOpenDistancePlusOne_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Tweezer.IncrementPosition();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnOpenDistanceMinusOne_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Tweezer.DecrementPosition();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Non-numeric text is ignored without a message. The cast keeps only the low 8 bits, so
        /// 300 is sent as 44 and -1 as 255.
        /// </summary>
        private void btnSetVoltageInADCounts_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                int adc;
                if (int.TryParse(tbVoltageInADCounts.Text, out adc))
                {
                    Tweezer.SetVoltage((byte)adc);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Signed 8-bit cast: values from -128 to 127 pass unchanged, while 200 is sent as -56.
        /// </summary>
        private void btnSetVelocityInADCounts_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                int adc;
                if (int.TryParse(tbVelocityInADCounts.Text, out adc))
                {
                    Tweezer.SetVelocity((sbyte)adc);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Same parsing as the voltage button, with the same unsigned 8-bit cast.
        /// </summary>
        private void btnSetPositionEncoderInADCounts_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                int adc;
                if (int.TryParse(tbPositionEncoderInADCounts.Text, out adc))
                {
                    Tweezer.SetEncoder((byte)adc);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnOpenFully_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Tweezer.OpenCompletely();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Shared stop flag for the duration test, cleared by the stop button and by Unloaded. It
        /// is checked before each open, hold, close and hold step, so a stop takes effect at the
        /// next step rather than during a motion.
        /// </summary>
        bool durationtestActive = false;
        private void btnDurationTestStart_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Endless cycle of open, 0.5 s hold, close and 0.5 s hold on a background task. A
            // UsbCommunicationException is reported and the cycle continues, while a
            // DisposingException or any other exception ends the loop. Starting again while a test
            // runs starts a second loop on the same flag, and one stop ends both.
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Start duration test");
                try
                {
                    durationtestActive = true;
                    // Calls go through ITweezer's parameterless OpenTweezer and CloseTweezer, so
                    // the panel's maximal flags, distances and close force are not passed in.
                    ITweezer tweezer = this.Tweezer;
                    do
                    {
                        try
                        {
                            //open
                            if (!durationtestActive)
                            {
                                break;
                            }
                            tweezer.OpenTweezer();
                            //hold
                            if (!durationtestActive)
                            {
                                break;
                            }
                            Thread.Sleep(TimeSpan.FromSeconds(0.5));
                            //close
                            if (!durationtestActive)
                            {
                                break;
                            }
                            tweezer.CloseTweezer();
                            //hold
                            if (!durationtestActive)
                            {
                                break;
                            }
                            Thread.Sleep(TimeSpan.FromSeconds(0.5));
                        }
                        catch (UsbCommunicationException usbex)
                        {
                            Utils.HandleException(usbex);
                        }
                    }
                    while (durationtestActive);
                }
                catch (DisposingException dex)
                {
                    Utils.HandleExpectedException(dex, true);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }
        private void btnDurationTestStop_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            durationtestActive = false;
        }
        /// <summary>
        /// Copies the newly selected preset into the three text boxes without sending anything;
        /// btnSetTargetInADCounts_Click sends them.
        /// </summary>
        private void cmbSampleTargets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var addedItems = e.AddedItems;
                // AddedItems is empty when the selection is cleared, and items that are not
                // SampleTargetHelper are skipped; in both cases the boxes keep their text.
                if (addedItems != null && addedItems.Count > 0)
                {
                    var item = addedItems[0] as SampleTargetHelper;
                    if (item != null)
                    {
                        this.tbPositionInCounts.Text = item.PositionInCounts.ToString();
                        this.tbForceThresholdInADCounts.Text = item.ForceThresholdInAdCounts.ToString();
                        this.tbForceInADCounts.Text = item.ForceInAdCounts.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Takes the tweezer's current position as the new opening distance through the forwarding
        /// property, which writes it into the tweezer. The closing button below does the same for
        /// ClosingDistance.
        /// </summary>
        private void btnUpdateOpeningDistance_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.OpeningDistance = Tweezer.Position;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnUpdateClosingDistance_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.ClosingDistance = Tweezer.Position;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Behaves like the close button with CloseMaximally forced to true, but runs on a default
        /// task rather than a LongRunning one.
        /// </summary>
        private void btnCloseFully_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask("Close tweezer");
                try
                {
                    Tweezer.CloseTweezer(true, DefaultCloseForce, ClosingDistance);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }
        /// <summary>
        /// Sent directly on the UI thread; errors are reported like those of the other handlers.
        /// </summary>
        private void btnPowerDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Tweezer.PowerDown();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
