/*
 * Drives the camera settings window. The constructor first asks the camera object held by the
 * owning CameraWindow which features it supports. It hides the controls for features the camera
 * does not report, and loads the current values and ranges into the controls that remain. After
 * that, most control handlers send the user's change straight back to the camera. INIT_NoEvents is
 * raised whenever the code fills controls itself, so handlers fired by those programmatic changes
 * return early instead of echoing the values back; finally blocks clear it again. LED settings
 * always apply to the connector chosen in comboBoxLedTarget, and an optional rotating LED demo
 * runs on a background thread that shares its dwell time through m_sync. Closing the window only
 * hides it, unless the camera window has flagged that its windows should close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VFU;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.CommonVisiosens;
using System.Linq;


namespace VFUWpfDemoApp
{
    /// <summary>
    /// Interaction logic for WindowCameraSettings.xaml
    /// </summary>
    public partial class WindowCameraSettings : Window
    {
        /// <summary>
        /// Owning window; every camera call in this class goes through its m_vfuCameraObject, and
        /// Window_Closing reads its close flag.
        /// </summary>
        private CameraWindow m_cameraWindow;
        /// <summary>
        /// Lock shared by the rotate-demo thread and the UI thread. The thread holds it while it
        /// sleeps, so a change to t_time waits until the current sleep ends.
        /// </summary>
        private object m_sync = new object();

        /// <summary>
        /// Raised while the code fills controls itself (constructor, LED target switch) so event
        /// handlers return at once. Without it, setting a slider's range or value during setup
        /// would write that value straight back to the camera.
        /// </summary>
        private bool INIT_NoEvents;

        /// <summary>
        /// Display strings for the trigger-type combo box. Handlers map the selected item back to a
        /// TriggerType by comparing against these same strings, so any text change must happen here
        /// only.
        /// </summary>
        private const string c_TriggerTypeRisingEdge = "Rising Edge";
        private const string c_TriggerTypeFallingEdge = "Falling Edge";

        /// <summary>
        /// Display strings for the LED target combo box. Every LED handler compares SelectedItem
        /// against them to pick the LedTarget, and any other value throws.
        /// </summary>
        private const string c_LedRingConnector = "Ring Connector";
        private const string c_LedBacksideConnector = "Backside Connector";

        /// <summary>
        /// Mode labels, in the order On, Off, Blink1, Blink2. Arrays built from them are indexed in
        /// the same order as the probe results for each LED slot.
        /// </summary>
        private const string c_LedModeOn = "On";
        private const string c_LedModeOff = "Off";
        private const string c_LedModeBlinkCh0 = "Blink1";
        private const string c_LedModeBlinkCh1 = "Blink2";

        /// <summary>
        /// Modes of the four LEDs saved when the rotate demo starts, written back when it stops.
        /// </summary>
        private LedMode[] m_ledModeLedDemo = new LedMode[4];
        /// <summary>
        /// Thread running RingLightThread while the rotate demo is active; null before the first
        /// start and after a stop that found it alive.
        /// </summary>
        private Thread tXfers = null;
        /// <summary>
        /// Dwell time in milliseconds for each step of the rotate demo, taken from
        /// sliderRotateDemo. Written under m_sync by the slider handler and read by the demo
        /// thread.
        /// </summary>
        private ushort t_time = 0;
        /// <summary>
        /// Loop flag for the demo thread. The thread checks it only once per full four-LED cycle.
        /// </summary>
        private bool bRunning = false;
        /// <summary>
        /// Connector the rotate demo drives, fixed when the demo starts so a later change of the
        /// target combo box does not redirect the running thread.
        /// </summary>
        private LedTarget m_ledTargetLedDemo = LedTarget.RING_CONNECTOR;


        /// <summary>
        /// Builds the window for one camera window's camera. Each feature section follows the same
        /// pattern: probe support, then either load the range and current value or collapse the
        /// feature's controls.
        /// </summary>
        public WindowCameraSettings(CameraWindow cameraWindow)
        {

            // One try covers every section, so an exception in any probe ends setup there.
            // Sections after it keep the state they have in the XAML.
            try
            {
                // Raised before InitializeComponent so any handler fired while XAML controls are
                // created or filled returns without calling the camera.
                INIT_NoEvents = true;
                InitializeComponent();

                // Must be set before any section runs, because every probe goes through this
                // window's camera object.
                m_cameraWindow = cameraWindow;

                #region PixelClock
                // Passed as a placeholder to the probing overload below; the real value is read
                // afterwards.
                byte pixelClockValue = 0;
                VFU.SelfDescribingInformation.PixelClockInfo pixelClockInfo;
                // The overload with out flag and info acts here as a capability query. The flag
                // tells whether a pixel clock setting exists, and the info carries its range in
                // MHz. The flag is kept in a field because ReducePixelClock checks it later.
                m_cameraWindow.m_vfuCameraObject.PixelClockGet(pixelClockValue, out m_pixelClockSupported, out pixelClockInfo);
                if (m_pixelClockSupported)
                {
                    // Reads the actual current clock into pixelClockValue, replacing the
                    // placeholder 0.
                    m_cameraWindow.m_vfuCameraObject.PixelClockGet(out pixelClockValue);
                    sliderPixelClock.Value = pixelClockValue;
                    // Slider bounds come from the camera's reported range, so the user cannot drag
                    // outside what the camera declared.
                    sliderPixelClock.Minimum = (pixelClockInfo.FrequencyMHz.MinValue);
                    sliderPixelClock.Maximum = (pixelClockInfo.FrequencyMHz.MaxValue);
                    // The text box is filled from the value read from the camera, not from the
                    // slider.
                    textBoxPixelClock.Text = pixelClockValue.ToString();
                }
                else
                {
                    // Collapsed removes the whole pixel clock group from layout.
                    ExpanderPixelClock.Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion

                #region GPIOs
                // Index 0 and 1 map to the In1 and In2 radio groups, index 2 and 3 to Out1 and
                // Out2, in that order in the code below.
                IOStatus[] testIOStatus = new IOStatus[4];
                bool[] testGPIOs = new bool[4];
                // Each probe passes High in one slot and NoChange in the other three; the out flag
                // says whether that GPIO line is present. Four separate calls give one flag per
                // line.
                m_cameraWindow.m_vfuCameraObject.CameraGPIOGet(IOStatus.High, IOStatus.NoChange, IOStatus.NoChange, IOStatus.NoChange, out testGPIOs[0]);
                m_cameraWindow.m_vfuCameraObject.CameraGPIOGet(IOStatus.NoChange, IOStatus.High, IOStatus.NoChange, IOStatus.NoChange, out testGPIOs[1]);
                m_cameraWindow.m_vfuCameraObject.CameraGPIOGet(IOStatus.NoChange, IOStatus.NoChange, IOStatus.High, IOStatus.NoChange, out testGPIOs[2]);
                m_cameraWindow.m_vfuCameraObject.CameraGPIOGet(IOStatus.NoChange, IOStatus.NoChange, IOStatus.NoChange, IOStatus.High, out testGPIOs[3]);
                // The GPIO group is only shown if at least one of the four lines is present. For
                // example, flags {true,false,false,true} show In1 and Out2 and hide In2 and Out1.
                if (testGPIOs[0] || testGPIOs[1] || testGPIOs[2] || testGPIOs[3])
                {
                    // One read returns the current level of all four lines; only the present ones
                    // are used below.
                    m_cameraWindow.m_vfuCameraObject.CameraGPIOGet(out testIOStatus[0], out testIOStatus[1], out testIOStatus[2], out testIOStatus[3]);
                    // A present line gets its High or Low radio button checked. Any status other
                    // than High is shown as Low.
                    if (testGPIOs[0])
                    {
                        if (testIOStatus[0] == IOStatus.High)
                            radioButtonIn1High.IsChecked = true;
                        else
                            radioButtonIn1Low.IsChecked = true;
                    }
                    else
                    {
                        // An absent line hides its label and both radio buttons, leaving the other
                        // lines' rows in place.
                        labelIn1.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonIn1High.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonIn1Low.Visibility = System.Windows.Visibility.Collapsed;
                    }


                    // Same pattern as In1 for the second input line, using index 1.
                    if (testGPIOs[1])
                    {
                        if (testIOStatus[1] == IOStatus.High)
                            radioButtonIn2High.IsChecked = true;
                        else
                            radioButtonIn2Low.IsChecked = true;
                    }
                    else
                    {
                        labelIn2.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonIn2High.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonIn2Low.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Output line Out1, index 2. Checking its radio button here fires
                    // radioButtonOut1*_Checked, which returns early because INIT_NoEvents is still
                    // set.
                    if (testGPIOs[2])
                    {
                        if (testIOStatus[2] == IOStatus.High)
                            radioButtonOut1High.IsChecked = true;
                        else
                            radioButtonOut1Low.IsChecked = true;
                    }
                    else
                    {
                        labelOut1.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonOut1High.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonOut1Low.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Output line Out2, index 3, handled like Out1.
                    if (testGPIOs[3])
                    {
                        if (testIOStatus[3] == IOStatus.High)
                            radioButtonOut2High.IsChecked = true;
                        else
                            radioButtonOut2Low.IsChecked = true;
                    }
                    else
                    {
                        labelOut2.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonOut2High.Visibility = System.Windows.Visibility.Collapsed;
                        radioButtonOut2Low.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    // No GPIO line is present, so the whole GPIO group is collapsed.
                    ExpanderCameraGPIO.Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion

                #region Strobe Out
                // Probes whether a trigger input exists. NoChange is passed so the probe requests
                // no level.
                bool TriggerPresent;
                m_cameraWindow.m_vfuCameraObject.TriggerStatusGet(IOStatus.NoChange, out TriggerPresent);
                // Only when a trigger input exists is its current level read and reflected in the
                // radio buttons.
                if (TriggerPresent)
                {
                    IOStatus triggerStatus;
                    m_cameraWindow.m_vfuCameraObject.TriggerStatusGet(out triggerStatus);
                    // Only High and Low are mapped to a radio button.
                    switch (triggerStatus)
                    {
                        case IOStatus.High:
                            radioButtonTriggerInHigh.IsChecked = true;
                            break;
                        case IOStatus.Low:
                            radioButtonTriggerInLow.IsChecked = true;
                            break;
                        default:
                            // Any other status throws here; the constructor's catch shows the
                            // message, and the LED, async, reset and blanking-line sections are
                            // then not set up.
                            throw new NotImplementedException();
                    }
                }
                else
                {
                    // Without a trigger input, its label, both level radio buttons and the refresh
                    // button are collapsed.
                    labelTriggerIn.Visibility = System.Windows.Visibility.Collapsed;
                    radioButtonTriggerInLow.Visibility = System.Windows.Visibility.Collapsed;
                    radioButtonTriggerInHigh.Visibility = System.Windows.Visibility.Collapsed;
                    button_RefreshTriggerIn.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Two probes, one per edge type, through the TriggerTypeSet overload with an out
                // flag. Only the supported edges become combo items. No item is selected here, so
                // comboBox_TriggerType_SelectionChanged first runs when the user picks one.
                bool TriggerRisingEdge;
                bool TriggerFallingEdge;
                m_cameraWindow.m_vfuCameraObject.TriggerTypeSet(TriggerType.RisingEdge, out TriggerRisingEdge);
                m_cameraWindow.m_vfuCameraObject.TriggerTypeSet(TriggerType.FallingEdge, out TriggerFallingEdge);
                if (TriggerRisingEdge) comboBox_TriggerType.Items.Add($"{c_TriggerTypeRisingEdge}");
                if (TriggerFallingEdge) comboBox_TriggerType.Items.Add($"{c_TriggerTypeFallingEdge}");


                // Trigger delay probe: the value 0 goes to the overload with out flag and range
                // info, and the flag decides whether the delay row is shown.
                bool TriggerDelayRegInfo;
                VFU.SelfDescribingInformation.TriggerDelayRegInfo triggerDelayRegInfo;
                m_cameraWindow.m_vfuCameraObject.TriggerDelaySet(0, out TriggerDelayRegInfo, out triggerDelayRegInfo);
                if (TriggerDelayRegInfo)
                {
                    // The range comes from the probe's info; the current register value is then
                    // read and shown in both the slider and the text box.
                    sliderTriggerDelay.Minimum = (triggerDelayRegInfo.TriggerDelayRegValue.MinValue);
                    sliderTriggerDelay.Maximum = (triggerDelayRegInfo.TriggerDelayRegValue.MaxValue);
                    ushort triggerDelayReg;
                    m_cameraWindow.m_vfuCameraObject.TriggerDelayGet(out triggerDelayReg);
                    sliderTriggerDelay.Value = triggerDelayReg;
                    textBoxTriggerDelayReg.Text = triggerDelayReg.ToString();
                }
                else
                {
                    // An unsupported delay hides only its own row, not the whole strobe group.
                    labelTriggerDelay.Visibility = System.Windows.Visibility.Collapsed;
                    sliderTriggerDelay.Visibility = System.Windows.Visibility.Collapsed;
                    textBoxTriggerDelayReg.Visibility = System.Windows.Visibility.Collapsed;
                }


                // Strobe delay probe and row setup, same pattern as trigger delay.
                bool StrobeDelayRegInfo;
                VFU.SelfDescribingInformation.StrobeDelayRegInfo strobeDelayRegInfo;
                m_cameraWindow.m_vfuCameraObject.StrobeDelaySet(0, out StrobeDelayRegInfo, out strobeDelayRegInfo);
                if (StrobeDelayRegInfo)
                {
                    sliderStrobeDelay.Minimum = (strobeDelayRegInfo.StrobeDelayRegValue.MinValue);
                    sliderStrobeDelay.Maximum = (strobeDelayRegInfo.StrobeDelayRegValue.MaxValue);
                    ushort strobeDelayReg;
                    m_cameraWindow.m_vfuCameraObject.StrobeDelayGet(out strobeDelayReg);
                    sliderStrobeDelay.Value = strobeDelayReg;
                    textBoxStrobeDelayReg.Text = strobeDelayReg.ToString();
                }
                else
                {
                    labelStrobeDelay.Visibility = System.Windows.Visibility.Collapsed;
                    sliderStrobeDelay.Visibility = System.Windows.Visibility.Collapsed;
                    textBoxStrobeDelayReg.Visibility = System.Windows.Visibility.Collapsed;
                }


                // Strobe duration probe and row setup, same pattern as trigger delay.
                bool StrobeDurationRegInfo;
                VFU.SelfDescribingInformation.StrobeDurationRegInfo strobeDurationRegInfo;
                m_cameraWindow.m_vfuCameraObject.StrobeDurationSet(0, out StrobeDurationRegInfo, out strobeDurationRegInfo);
                if (StrobeDurationRegInfo)
                {
                    sliderStrobeDuration.Minimum = (strobeDurationRegInfo.StrobeDurationRegValue.MinValue);
                    sliderStrobeDuration.Maximum = (strobeDurationRegInfo.StrobeDurationRegValue.MaxValue);
                    ushort strobeDurationReg;
                    m_cameraWindow.m_vfuCameraObject.StrobeDurationGet(out strobeDurationReg);
                    sliderStrobeDuration.Value = strobeDurationReg;
                    textBoxStrobeDurationReg.Text = strobeDurationReg.ToString();
                }
                else
                {
                    labelStrobeDuration.Visibility = System.Windows.Visibility.Collapsed;
                    sliderStrobeDuration.Visibility = System.Windows.Visibility.Collapsed;
                    textBoxStrobeDurationReg.Visibility = System.Windows.Visibility.Collapsed;
                }
                // label6 and button3 are collapsed only when both strobe delay and strobe duration
                // are unsupported. If either one exists they stay visible.
                if (!StrobeDelayRegInfo && !StrobeDurationRegInfo)
                {
                    label6.Visibility = System.Windows.Visibility.Collapsed;
                    button3.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The strobe group is collapsed only when all six checks failed: trigger input,
                // rising edge, falling edge, trigger delay, strobe delay and strobe duration.
                if (!TriggerPresent && !TriggerRisingEdge && !TriggerFallingEdge && !TriggerDelayRegInfo && !StrobeDelayRegInfo && !StrobeDurationRegInfo)
                {
                    ExpanderCameraStrobeOut.Visibility = Visibility.Collapsed;
                }
                #endregion


                #region LED
                // Probes both LED connectors by passing NoChange for all four LEDs. Each supported
                // connector becomes a target combo item, ring first.
                bool RingConnectorSupported;
                bool BacksideConnectorSupported;
                m_cameraWindow.m_vfuCameraObject.LedModeSet(LedTarget.RING_CONNECTOR, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out RingConnectorSupported);
                m_cameraWindow.m_vfuCameraObject.LedModeSet(LedTarget.BACKSIDE_CONECTOR, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out BacksideConnectorSupported);
                if (RingConnectorSupported) comboBoxLedTarget.Items.Add($"{c_LedRingConnector}");
                if (BacksideConnectorSupported) comboBoxLedTarget.Items.Add($"{c_LedBacksideConnector}");

                // Initial value only; it is overwritten in both branches below whenever any
                // connector is supported.
                LedTarget connector = LedTarget.RING_CONNECTOR;
                if (RingConnectorSupported || BacksideConnectorSupported)
                {
                    // When both connectors are supported the ring connector is chosen, so the LED
                    // controls first show the ring connector's capabilities and modes.
                    if (RingConnectorSupported)
                    {
                        connector = LedTarget.RING_CONNECTOR;
                        comboBoxLedTarget.Text = c_LedRingConnector;
                    }
                    else
                    {
                        connector = LedTarget.BACKSIDE_CONECTOR;
                        comboBoxLedTarget.Text = c_LedBacksideConnector;
                    }


                    // Index i of this array names the mode probed into ledModeX[i], so the loops
                    // below can add only the supported labels while keeping the On, Off, Blink1,
                    // Blink2 order.
                    string[] LedModeStrings = new string[4] { c_LedModeOn, c_LedModeOff, c_LedModeBlinkCh0, c_LedModeBlinkCh1 };
                    // Items are cleared before the supported modes are added, so each combo lists
                    // only this connector's modes.
                    comboBoxLed1.Items.Clear();
                    // LED slot 1 probing: four calls, each setting one mode in slot 1 and NoChange
                    // in the others; the flags say which modes slot 1 accepts.
                    bool[] ledMode1 = new bool[4];
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.ON, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[0]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.OFF, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[1]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.BLINK_CH0, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[2]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.BLINK_CH1, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[3]);
                    for (int i = 0; i < 4; i++)
                    {
                        if (ledMode1[i]) comboBoxLed1.Items.Add($"{LedModeStrings[i]}");
                    }
                    bool enableLed1 = true;
                    // A slot that accepts none of the four modes has its label and combo collapsed
                    // and is marked as not enabled.
                    if (!ledMode1[0] && !ledMode1[1] && !ledMode1[2] && !ledMode1[3])
                    {
                        labelLed1.Visibility = System.Windows.Visibility.Collapsed;
                        comboBoxLed1.Visibility = System.Windows.Visibility.Collapsed;
                        enableLed1 = false;
                    }


                    // LED slot 2 probing, same pattern with the mode in the second position.
                    comboBoxLed2.Items.Clear();
                    bool[] ledMode2 = new bool[4];
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.ON, LedMode.NoChange, LedMode.NoChange, out ledMode2[0]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.OFF, LedMode.NoChange, LedMode.NoChange, out ledMode2[1]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.BLINK_CH0, LedMode.NoChange, LedMode.NoChange, out ledMode2[2]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.BLINK_CH1, LedMode.NoChange, LedMode.NoChange, out ledMode2[3]);
                    for (int i = 0; i < 4; i++)
                    {
                        if (ledMode2[i]) comboBoxLed2.Items.Add($"{LedModeStrings[i]}");
                    }
                    bool enableLed2 = true;
                    if (!ledMode2[0] && !ledMode2[1] && !ledMode2[2] && !ledMode2[3])
                    {
                        labelLed2.Visibility = System.Windows.Visibility.Collapsed;
                        comboBoxLed2.Visibility = System.Windows.Visibility.Collapsed;
                        enableLed2 = false;
                    }


                    // LED slot 3 probing, same pattern with the mode in the third position.
                    comboBoxLed3.Items.Clear();
                    bool[] ledMode3 = new bool[4];
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.ON, LedMode.NoChange, out ledMode3[0]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.OFF, LedMode.NoChange, out ledMode3[1]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH0, LedMode.NoChange, out ledMode3[2]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH1, LedMode.NoChange, out ledMode3[3]);
                    for (int i = 0; i < 4; i++)
                    {
                        if (ledMode3[i]) comboBoxLed3.Items.Add($"{LedModeStrings[i]}");
                    }
                    bool enableLed3 = true;
                    if (!ledMode3[0] && !ledMode3[1] && !ledMode3[2] && !ledMode3[3])
                    {
                        labelLed3.Visibility = System.Windows.Visibility.Collapsed;
                        comboBoxLed3.Visibility = System.Windows.Visibility.Collapsed;
                        enableLed3 = false;
                    }


                    // LED slot 4 probing, same pattern with the mode in the fourth position.
                    comboBoxLed4.Items.Clear();
                    bool[] ledMode4 = new bool[4];
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.ON, out ledMode4[0]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.OFF, out ledMode4[1]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH0, out ledMode4[2]);
                    m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH1, out ledMode4[3]);
                    for (int i = 0; i < 4; i++)
                    {
                        if (ledMode4[i]) comboBoxLed4.Items.Add($"{LedModeStrings[i]}");
                    }
                    bool enableLed4 = true;
                    if (!ledMode4[0] && !ledMode4[1] && !ledMode4[2] && !ledMode4[3])
                    {
                        labelLed4.Visibility = System.Windows.Visibility.Collapsed;
                        comboBoxLed4.Visibility = System.Windows.Visibility.Collapsed;
                        enableLed4 = false;
                    }
                    // The rotate demo drives all four LEDs with ON and OFF. Its controls are
                    // collapsed if any one slot accepted no mode at all.
                    if (!enableLed1 || !enableLed2 || !enableLed3 || !enableLed4)
                    {
                        checkBoxRotateDemo.Visibility = System.Windows.Visibility.Collapsed;
                        labelRotateDemo.Visibility = System.Windows.Visibility.Collapsed;
                        sliderRotateDemo.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    // Reads the current mode of each LED on the chosen connector so each combo
                    // shows the live state.
                    LedMode[] ledMode = new LedMode[4];
                    m_cameraWindow.m_vfuCameraObject.LedModeGet(connector, out ledMode[0], out ledMode[1], out ledMode[2], out ledMode[3]);
                    // Pairs slot i with its combo so one loop can set all four texts.
                    ComboBox[] ledCombos = new ComboBox[4] { comboBoxLed1, comboBoxLed2, comboBoxLed3, comboBoxLed4 };
                    for (int i = 0; i < 4; i++)
                    {
                        // Each known mode is shown by its label string.
                        switch (ledMode[i])
                        {
                            case LedMode.ON:
                                ledCombos[i].Text = c_LedModeOn;
                                break;
                            case LedMode.OFF:
                                ledCombos[i].Text = c_LedModeOff;
                                break;
                            case LedMode.BLINK_CH0:
                                ledCombos[i].Text = c_LedModeBlinkCh0;
                                break;
                            case LedMode.BLINK_CH1:
                                ledCombos[i].Text = c_LedModeBlinkCh1;
                                break;
                            default:
                                // An unknown mode throws into the constructor's catch, which skips
                                // the rest of the LED section and everything after it.
                                throw new NotImplementedException();
                        }
                    }

                    // These run after the collapse above. A combo whose slot has no modes ends up
                    // Hidden, which keeps its layout space, while its label stays Collapsed.
                    if (!ledMode1[0] && !ledMode1[1] && !ledMode1[2] && !ledMode1[3]) comboBoxLed1.Visibility = Visibility.Hidden;
                    if (!ledMode2[0] && !ledMode2[1] && !ledMode2[2] && !ledMode2[3]) comboBoxLed2.Visibility = Visibility.Hidden;
                    if (!ledMode3[0] && !ledMode3[1] && !ledMode3[2] && !ledMode3[3]) comboBoxLed3.Visibility = Visibility.Hidden;
                    if (!ledMode4[0] && !ledMode4[1] && !ledMode4[2] && !ledMode4[3]) comboBoxLed4.Visibility = Visibility.Hidden;

                    // Blink channel 0 prescaler probe: the value 0 goes to the query overload,
                    // which returns a support flag and the allowed range for this connector.
                    byte prescalerValueCh0 = (byte)0;
                    bool prescalerInfoCh0;
                    VFU.SelfDescribingInformation.LedPrescalerInfo prescalerInfo;
                    m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH0, prescalerValueCh0, out prescalerInfoCh0, out prescalerInfo);
                    // When supported, the slider bounds are set from the range before the current
                    // prescaler is read and placed on the slider.
                    if (prescalerInfoCh0)
                    {
                        sliderPreScalerCh0.Minimum = (prescalerInfo.prescalerValue.MinValue);
                        sliderPreScalerCh0.Maximum = (prescalerInfo.prescalerValue.MaxValue);
                        m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH0, out prescalerValueCh0);
                        sliderPreScalerCh0.Value = (prescalerValueCh0);

                    }
                    else
                    {
                        // Hidden, not Collapsed, so the slider keeps its place in the layout;
                        // comboBoxLedTarget_SelectionChanged can make it Visible again for another
                        // connector.
                        sliderPreScalerCh0.Visibility = Visibility.Hidden;
                        labelPreScaleraCh0.Visibility = Visibility.Hidden;
                    }

                    // Same probe and setup for the blink channel 1 prescaler. It reuses the
                    // prescalerInfo variable, which is safe because channel 0's range has already
                    // been copied into its slider.
                    byte prescalerValueCh1 = (byte)0;
                    bool prescalerInfoCh1;
                    m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH1, prescalerValueCh1, out prescalerInfoCh1, out prescalerInfo);
                    if (prescalerInfoCh1)
                    {
                        sliderPreScalerCh1.Minimum = (prescalerInfo.prescalerValue.MinValue);
                        sliderPreScalerCh1.Maximum = (prescalerInfo.prescalerValue.MaxValue);
                        m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH1, out prescalerValueCh1);
                        sliderPreScalerCh1.Value = (prescalerValueCh1);

                    }
                    else
                    {
                        sliderPreScalerCh1.Visibility = Visibility.Hidden;
                        labelPreScalerCh1.Visibility = Visibility.Hidden;
                    }

                    // PWM probe for blink channel 0 through the LedPwmSet overload with an out
                    // flag and range info. When supported, the current value is read with
                    // LedPwmGet.
                    byte pwmValueCh0 = (byte)0;
                    bool pwmInfoCh0;
                    VFU.SelfDescribingInformation.LedPWMInfo pwmInfo;
                    m_cameraWindow.m_vfuCameraObject.LedPwmSet(connector, LedMode.BLINK_CH0, pwmValueCh0, out pwmInfoCh0, out pwmInfo);
                    if (pwmInfoCh0)
                    {
                        sliderPwmCh0.Minimum = (pwmInfo.pwmValue.MinValue);
                        sliderPwmCh0.Maximum = (pwmInfo.pwmValue.MaxValue);
                        m_cameraWindow.m_vfuCameraObject.LedPwmGet(connector, LedMode.BLINK_CH0, out pwmValueCh0);
                        sliderPwmCh0.Value = (pwmValueCh0);
                    }
                    else
                    {
                        sliderPwmCh0.Visibility = Visibility.Hidden;
                        labelPwmCh0.Visibility = Visibility.Hidden;
                    }

                    // Same PWM probe and setup for blink channel 1. It reuses pwmInfo after
                    // channel 0's range has been copied.
                    byte pwmValueCh1 = (byte)0;
                    bool pwmInfoCh1;
                    m_cameraWindow.m_vfuCameraObject.LedPwmSet(connector, LedMode.BLINK_CH1, pwmValueCh1, out pwmInfoCh1, out pwmInfo);
                    if (pwmInfoCh1)
                    {
                        sliderPwmCh1.Minimum = (pwmInfo.pwmValue.MinValue);
                        sliderPwmCh1.Maximum = (pwmInfo.pwmValue.MaxValue);
                        m_cameraWindow.m_vfuCameraObject.LedPwmGet(connector, LedMode.BLINK_CH1, out pwmValueCh1);
                        sliderPwmCh1.Value = (pwmValueCh1);
                    }
                    else
                    {
                        sliderPwmCh1.Visibility = Visibility.Hidden;
                        labelPwmCh1.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // No LED connector is supported, so the whole LED group is collapsed and none
                    // of the LED probes run.
                    ExpanderLed.Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion

                #region Async Image Transfers
                // Async image transfer probe: true goes to the overload with an out flag, and the
                // flag decides whether the group is shown.
                bool AsyncImageTransferInfo;
                m_cameraWindow.m_vfuCameraObject.AsynchronousImageTransferSet(true, out AsyncImageTransferInfo);
                if (AsyncImageTransferInfo == true)
                {
                    bool async;
                    // The current transfer mode selects Async or Sync. Checking a radio button
                    // here fires its handler, which returns because INIT_NoEvents is set.
                    m_cameraWindow.m_vfuCameraObject.AsynchronousImageTransferGet(out async);
                    if (async == true)
                    {
                        radioButtonAsync.IsChecked = true;
                    }
                    else
                    {
                        radioButtonSync.IsChecked = true;
                    }
                }
                else
                {
                    ExpanderAsync.Visibility = System.Windows.Visibility.Collapsed;
                }

                #endregion

                bool ResetCameraPerformInfo;
                // The out flag from this overload decides whether the reset group is shown;
                // buttonReset_Click performs the actual reset.
                m_cameraWindow.m_vfuCameraObject.ResetCameraPerform(out ResetCameraPerformInfo);

                if (ResetCameraPerformInfo == false)
                {
                    ExpanderReset.Visibility = System.Windows.Visibility.Collapsed;
                }

                #region VFU.M033 feature: VerticalBlankingLines
                // Vertical blanking lines are only offered when the camera object is an M033Cam.
                // Any other camera type collapses the group.
                if (m_cameraWindow.m_vfuCameraObject is VFU.M033.M033Cam)
                {
                    VFU.M033.M033Cam vfuCameraM033 = (m_cameraWindow.m_vfuCameraObject as VFU.M033.M033Cam);

                    bool verticalBlankingLinesByValueInfo;
                    VFU.SelfDescribingInformation.VerticalBlankingLinesInfo verticalBlankingLinesInfo = new VFU.SelfDescribingInformation.VerticalBlankingLinesInfo();
                    // Probe with 0 on the M033 type; the flag and info give support and the
                    // allowed range in lines.
                    vfuCameraM033.VerticalBlankingLinesSet(0, out verticalBlankingLinesByValueInfo, out verticalBlankingLinesInfo);
                    if (verticalBlankingLinesByValueInfo)
                    {
                        sliderVerticalBlankingLines.Minimum = (verticalBlankingLinesInfo.verticalBlankingLines.MinValue);
                        sliderVerticalBlankingLines.Maximum = (verticalBlankingLinesInfo.verticalBlankingLines.MaxValue);
                        Int32 verticalBlankingLines;
                        // Reads the current line count from the camera; the slider and text box
                        // both start from this value.
                        vfuCameraM033.VerticalBlankingLinesGet(out verticalBlankingLines);
                        sliderVerticalBlankingLines.Value = (verticalBlankingLines);
                        textBoxVerticalBlankingLines.Text = verticalBlankingLines.ToString();
                    }
                    else
                    {
                        ExpanderVerticalBlankingLines.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    ExpanderVerticalBlankingLines.Visibility = System.Windows.Visibility.Collapsed;
                }

                #endregion

            }
            catch (Exception e)
            {
                // Any exception thrown during setup is reported here in one message box, and the
                // window still opens with whatever was set up so far.
                MessageBox.Show("Error: " + e.Message);
            }
            finally
            {
                // Cleared in finally so the handlers become active even after a failed setup. If
                // it stayed set, every control would silently stop talking to the camera.
                INIT_NoEvents = false;
            }




        }

        #region Camera Automatic Settings

        /// <summary>
        /// Public step-down of the pixel clock by one, only when the pixel clock checkbox is ticked
        /// and the constructor found the feature supported. It changes the slider, whose
        /// ValueChanged handler then sends the new clock to the camera.
        /// </summary>
        public void ReducePixelClock()
        {
            try
            {
                // Both conditions must hold; IsChecked is a nullable bool, so it is compared with
                // true.
                if (checkBox_PixelClock.IsChecked == true && m_pixelClockSupported == true)
                {
                    byte theValue;
                    // The range check uses the clock read back from the camera, not the slider
                    // position.
                    m_cameraWindow.m_vfuCameraObject.PixelClockGet(out theValue);
                    // A clock already at the slider minimum is left as is. Example: minimum 5,
                    // maximum 40, camera at 20 passes; camera at 5 does not.
                    if ((theValue > sliderPixelClock.Minimum) && (theValue <= sliderPixelClock.Maximum))
                    {
                        // Casting to byte drops any fraction, and the subtraction gives an int.
                        // Example: slider at 20 becomes 19, slider_PixelClock_ValueChanged fires
                        // and calls PixelClockSet(19).
                        sliderPixelClock.Value = (byte)sliderPixelClock.Value - 1;
                    }
                }
            }
            catch (NotSupportedException)
            {

            }
            catch (Exception ex)
            {
                // NotSupportedException is ignored silently by the catch above; any other
                // exception shows this fixed message.
                MessageBox.Show("Automatic pixel clock reducing not supported in external trigger mode.", "Camera error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
        #endregion

        #region Pixel Clock Setting

        /// <summary>
        /// Set once by the constructor's pixel clock probe; read by ReducePixelClock.
        /// </summary>
        private bool m_pixelClockSupported;
        /// <summary>
        /// Sends the slider position to the camera as a byte, dropping any fraction: 12.7 becomes
        /// 12.
        /// </summary>
        private void slider_PixelClock_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            try
            {
                // A failed set is reported, but the text box below is still updated to the slider
                // position.
                m_cameraWindow.m_vfuCameraObject.PixelClockSet((byte)sliderPixelClock.Value);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
            // Keeps the text box in step with the slider whether the change came from dragging,
            // from ReducePixelClock or from the text box itself.
            textBoxPixelClock.Text = ((byte)sliderPixelClock.Value).ToString();
        }

        /// <summary>
        /// Enter commits the typed clock. Every other key colours the box red to mark unconfirmed
        /// input.
        /// </summary>
        private void textBoxPixelClock_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                try
                {
                    // Parsing as uint rejects negative and non-numeric text with an exception,
                    // which is reported, and the box stays red.
                    uint thevalue = uint.Parse(textBoxPixelClock.Text);
                    // Assigning the slider fires slider_PixelClock_ValueChanged, so the camera is
                    // set and the text box is rewritten with the byte value. Slider coerces values
                    // outside Minimum and Maximum into range.
                    sliderPixelClock.Value = thevalue;
                    // White marks the typed value as applied.
                    textBoxPixelClock.Background = Brushes.White;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // Any key other than Enter, including arrows and Tab, turns the box red until
                // Enter is pressed.
                textBoxPixelClock.Background = Brushes.Red;
            }
        }
        #endregion


        #region Camera output GPIO

        /// <summary>
        /// Out1 handlers set the first output line and pass NoChange for the second, so only one
        /// line changes per click.
        /// </summary>
        private void radioButtonOut1High_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.CameraGPIOSet(IOStatus.High, IOStatus.NoChange);
        }

        private void radioButtonOut1Low_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.CameraGPIOSet(IOStatus.Low, IOStatus.NoChange);
        }

        /// <summary>
        /// Out2 handlers set the second output line and leave the first one alone.
        /// </summary>
        private void radioButtonOut2High_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.CameraGPIOSet(IOStatus.NoChange, IOStatus.High);
        }

        private void radioButtonOut2Low_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.CameraGPIOSet(IOStatus.NoChange, IOStatus.Low);
        }

        /// <summary>
        /// Re-reads all four GPIO levels and updates the radio buttons.
        /// </summary>
        private void button_GpioRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            IOStatus[] testIOStatus = new IOStatus[4];
            // Reads all four lines even if some were hidden at startup; absent lines still get a
            // radio button checked, though it stays collapsed.
            m_cameraWindow.m_vfuCameraObject.CameraGPIOGet(out testIOStatus[0], out testIOStatus[1], out testIOStatus[2], out testIOStatus[3]);
            if (testIOStatus[0] == IOStatus.High)
                radioButtonIn1High.IsChecked = true;
            else
                radioButtonIn1Low.IsChecked = true;
            if (testIOStatus[1] == IOStatus.High)
                radioButtonIn2High.IsChecked = true;
            else
                radioButtonIn2Low.IsChecked = true;
            // INIT_NoEvents is false here, so checking an output radio button that was not already
            // checked fires its Checked handler. That handler writes the level just read back to
            // the camera.
            if (testIOStatus[2] == IOStatus.High)
                radioButtonOut1High.IsChecked = true;
            else
                radioButtonOut1Low.IsChecked = true;
            if (testIOStatus[3] == IOStatus.High)
                radioButtonOut2High.IsChecked = true;
            else
                radioButtonOut2Low.IsChecked = true;

        }
        #endregion

        #region Strobe Out

        /// <summary>
        /// These trigger-input controls only show a notice and make no camera call.
        /// </summary>
        private void button_RefreshTriggerIn_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            MessageBox.Show("Currently not Implemented feature in DemoApplication.");

        }


        private void radioButtonTriggerInHigh_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            MessageBox.Show("Currently not Implemented feature in DemoApplication.");
        }

        private void radioButtonTriggerInLow_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            MessageBox.Show("Currently not Implemented feature in DemoApplication.");
        }

        /// <summary>
        /// Maps the selected label back to a TriggerType and applies it.
        /// </summary>
        private void comboBox_TriggerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (INIT_NoEvents) return;
            TriggerType triggerType;
            string selected = comboBox_TriggerType.SelectedItem as string;
            // Compares against the same constants used to fill the combo; any other selection
            // throws.
            if (selected == c_TriggerTypeRisingEdge)
            {
                triggerType = TriggerType.RisingEdge;
            }
            else if (selected == c_TriggerTypeFallingEdge)
            {
                triggerType = TriggerType.FallingEdge;
            }
            else
            {
                throw new NotImplementedException();
            }

            // The overload without the out flag is used here to apply the type.
            m_cameraWindow.m_vfuCameraObject.TriggerTypeSet(triggerType);

        }


        /// <summary>
        /// Sends the new slider value to the camera as an unsigned 16-bit register value, dropping
        /// any fraction, then mirrors it in the text box.
        /// </summary>
        private void sliderTriggerDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.TriggerDelaySet((ushort)e.NewValue);
            textBoxTriggerDelayReg.Text = (((ushort)sliderTriggerDelay.Value)).ToString();
        }


        /// <summary>
        /// Strobe delay slider, same pattern as trigger delay.
        /// </summary>
        private void sliderStrobeDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.StrobeDelaySet((ushort)e.NewValue);
            textBoxStrobeDelayReg.Text = (((ushort)sliderStrobeDelay.Value)).ToString();
        }


        /// <summary>
        /// Strobe duration slider, same pattern as trigger delay.
        /// </summary>
        private void sliderStrobeDuration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.StrobeDurationSet((ushort)e.NewValue);
            textBoxStrobeDurationReg.Text = (((ushort)sliderStrobeDuration.Value)).ToString();
        }


        /// <summary>
        /// Fires one software trigger, so the strobe output can be checked without an external
        /// trigger signal.
        /// </summary>
        private void buttonStrobeOutTest_Click(object sender, RoutedEventArgs e)
        {
            m_cameraWindow.m_vfuCameraObject.SoftwareTriggerPerform();
        }

        #endregion

        #region LED

        /// <summary>
        /// Rebuilds every LED control for the newly selected connector, because supported modes and
        /// ranges can differ per connector.
        /// </summary>
        private void comboBoxLedTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (INIT_NoEvents) return;
            // Raised for the whole rebuild so clearing combos, setting their text and moving the
            // sliders does not write modes, PWM or prescaler values to the new connector. The
            // finally below lowers it again.
            INIT_NoEvents = true;
            try
            {
            LedTarget connector;
            // Same string-to-LedTarget mapping as the other LED handlers; an unexpected selection
            // throws out of the try, and the finally still clears the flag.
            string selected = comboBoxLedTarget.SelectedItem as string;
            if (selected == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if (selected == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }
            // Same per-slot probing as the constructor: each slot's combo is cleared and refilled
            // with the modes this connector accepts, in On, Off, Blink1, Blink2 order.
            string[] LedModeStrings = new string[4] { c_LedModeOn, c_LedModeOff, c_LedModeBlinkCh0, c_LedModeBlinkCh1 };
            comboBoxLed1.Items.Clear();
            bool[] ledMode1 = new bool[4];
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.ON, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[0]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.OFF, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[1]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.BLINK_CH0, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[2]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.BLINK_CH1, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, out ledMode1[3]);
            for (int i = 0; i < 4; i++)
            {
                if (ledMode1[i]) comboBoxLed1.Items.Add($"{LedModeStrings[i]}");
            }
            comboBoxLed2.Items.Clear();
            bool[] ledMode2 = new bool[4];
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.ON, LedMode.NoChange, LedMode.NoChange, out ledMode2[0]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.OFF, LedMode.NoChange, LedMode.NoChange, out ledMode2[1]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.BLINK_CH0, LedMode.NoChange, LedMode.NoChange, out ledMode2[2]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.BLINK_CH1, LedMode.NoChange, LedMode.NoChange, out ledMode2[3]);
            for (int i = 0; i < 4; i++)
            {
                if (ledMode2[i]) comboBoxLed2.Items.Add($"{LedModeStrings[i]}");
            }
            comboBoxLed3.Items.Clear();
            bool[] ledMode3 = new bool[4];
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.ON, LedMode.NoChange, out ledMode3[0]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.OFF, LedMode.NoChange, out ledMode3[1]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH0, LedMode.NoChange, out ledMode3[2]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH1, LedMode.NoChange, out ledMode3[3]);
            for (int i = 0; i < 4; i++)
            {
                if (ledMode3[i]) comboBoxLed3.Items.Add($"{LedModeStrings[i]}");
            }
            comboBoxLed4.Items.Clear();
            bool[] ledMode4 = new bool[4];
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.ON, out ledMode4[0]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.OFF, out ledMode4[1]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH0, out ledMode4[2]);
            m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH1, out ledMode4[3]);
            for (int i = 0; i < 4; i++)
            {
                if (ledMode4[i]) comboBoxLed4.Items.Add($"{LedModeStrings[i]}");
            }

            // Shows each LED's current mode on the new connector in its combo.
            LedMode[] ledMode = new LedMode[4];
            m_cameraWindow.m_vfuCameraObject.LedModeGet(connector, out ledMode[0], out ledMode[1], out ledMode[2], out ledMode[3]);
            ComboBox[] ledCombos = new ComboBox[4] { comboBoxLed1, comboBoxLed2, comboBoxLed3, comboBoxLed4 };
            for (int i = 0; i < 4; i++)
            {
                switch (ledMode[i])
                {
                    case LedMode.ON:
                        ledCombos[i].Text = c_LedModeOn;
                        break;
                    case LedMode.OFF:
                        ledCombos[i].Text = c_LedModeOff;
                        break;
                    case LedMode.BLINK_CH0:
                        ledCombos[i].Text = c_LedModeBlinkCh0;
                        break;
                    case LedMode.BLINK_CH1:
                        ledCombos[i].Text = c_LedModeBlinkCh1;
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            // Unlike the constructor, visibility is set both ways, so a combo hidden for the
            // previous connector becomes visible again when this one supports modes for that slot.
            // Labels and the rotate-demo controls are not changed here.
            comboBoxLed1.Visibility = (!ledMode1[0] && !ledMode1[1] && !ledMode1[2] && !ledMode1[3]) ? Visibility.Hidden : Visibility.Visible;
            comboBoxLed2.Visibility = (!ledMode2[0] && !ledMode2[1] && !ledMode2[2] && !ledMode2[3]) ? Visibility.Hidden : Visibility.Visible;
            comboBoxLed3.Visibility = (!ledMode3[0] && !ledMode3[1] && !ledMode3[2] && !ledMode3[3]) ? Visibility.Hidden : Visibility.Visible;
            comboBoxLed4.Visibility = (!ledMode4[0] && !ledMode4[1] && !ledMode4[2] && !ledMode4[3]) ? Visibility.Hidden : Visibility.Visible;

            // Prescaler and PWM probes as in the constructor, but supported controls are also made
            // Visible again so a switch back from a connector that lacked them restores them.
            byte prescalerValueCh0 = (byte)0;
            bool prescalerInfoCh0;
            VFU.SelfDescribingInformation.LedPrescalerInfo prescalerInfo;
            m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH0, prescalerValueCh0, out prescalerInfoCh0, out prescalerInfo);
            if (prescalerInfoCh0)
            {
                sliderPreScalerCh0.Visibility = Visibility.Visible;
                labelPreScaleraCh0.Visibility = Visibility.Visible;
                sliderPreScalerCh0.Minimum = (prescalerInfo.prescalerValue.MinValue);
                sliderPreScalerCh0.Maximum = (prescalerInfo.prescalerValue.MaxValue);
                m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH0, out prescalerValueCh0);
                sliderPreScalerCh0.Value = (prescalerValueCh0);

            }
            else
            {
                sliderPreScalerCh0.Visibility = Visibility.Hidden;
                labelPreScaleraCh0.Visibility = Visibility.Hidden;
            }

            byte prescalerValueCh1 = (byte)0;
            bool prescalerInfoCh1;
            m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH1, prescalerValueCh1, out prescalerInfoCh1, out prescalerInfo);
            if (prescalerInfoCh1)
            {
                sliderPreScalerCh1.Visibility = Visibility.Visible;
                labelPreScalerCh1.Visibility = Visibility.Visible;
                sliderPreScalerCh1.Minimum = (prescalerInfo.prescalerValue.MinValue);
                sliderPreScalerCh1.Maximum = (prescalerInfo.prescalerValue.MaxValue);
                m_cameraWindow.m_vfuCameraObject.LedPrescalerGet(connector, LedMode.BLINK_CH1, out prescalerValueCh1);
                sliderPreScalerCh1.Value = (prescalerValueCh1);

            }
            else
            {
                sliderPreScalerCh1.Visibility = Visibility.Hidden;
                labelPreScalerCh1.Visibility = Visibility.Hidden;
            }

            byte pwmValueCh0 = (byte)0;
            bool pwmInfoCh0;
            VFU.SelfDescribingInformation.LedPWMInfo pwmInfo;
            m_cameraWindow.m_vfuCameraObject.LedPwmSet(connector, LedMode.BLINK_CH0, pwmValueCh0, out pwmInfoCh0, out pwmInfo);
            if (pwmInfoCh0)
            {
                sliderPwmCh0.Visibility = Visibility.Visible;
                labelPwmCh0.Visibility = Visibility.Visible;
                sliderPwmCh0.Minimum = (pwmInfo.pwmValue.MinValue);
                sliderPwmCh0.Maximum = (pwmInfo.pwmValue.MaxValue);
                m_cameraWindow.m_vfuCameraObject.LedPwmGet(connector, LedMode.BLINK_CH0, out pwmValueCh0);
                sliderPwmCh0.Value = (pwmValueCh0);
            }
            else
            {
                sliderPwmCh0.Visibility = Visibility.Hidden;
                labelPwmCh0.Visibility = Visibility.Hidden;
            }
            byte pwmValueCh1 = (byte)0;
            bool pwmInfoCh1;
            m_cameraWindow.m_vfuCameraObject.LedPwmSet(connector, LedMode.BLINK_CH1, pwmValueCh1, out pwmInfoCh1, out pwmInfo);
            if (pwmInfoCh1)
            {
                sliderPwmCh1.Visibility = Visibility.Visible;
                labelPwmCh1.Visibility = Visibility.Visible;
                sliderPwmCh1.Minimum = (pwmInfo.pwmValue.MinValue);
                sliderPwmCh1.Maximum = (pwmInfo.pwmValue.MaxValue);
                m_cameraWindow.m_vfuCameraObject.LedPwmGet(connector, LedMode.BLINK_CH1, out pwmValueCh1);
                sliderPwmCh1.Value = (pwmValueCh1);
            }
            else
            {
                sliderPwmCh1.Visibility = Visibility.Hidden;
                labelPwmCh1.Visibility = Visibility.Hidden;
            }

            }
            finally
            {
            // Lowered only after all controls reflect the new connector, so user changes from now
            // on go to it.
            INIT_NoEvents = false;
            }
        }


        /// <summary>
        /// Applies the mode chosen in LED slot 1 to the selected connector and passes NoChange for
        /// the other three slots.
        /// </summary>
        private void comboBoxLed1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;
            // The connector is resolved from comboBoxLedTarget on every change rather than stored,
            // so mode changes always go to the connector shown.
            string selected = comboBoxLedTarget.SelectedItem as string;
            if (selected == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if (selected == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }
            ComboBox ledCombo = comboBoxLed1;
            // The selected label is matched against the mode constants; an unknown label throws.
            string ledMode = ledCombo.SelectedItem as string;
            if (ledMode == c_LedModeOn)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.ON, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeOff)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.OFF, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeBlinkCh0)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.BLINK_CH0, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeBlinkCh1)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.BLINK_CH1, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Slot 2 handler; the chosen mode goes in the second position and NoChange in the others.
        /// </summary>
        private void comboBoxLed2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;
            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }
            ComboBox ledCombo = comboBoxLed2;
            string ledMode = ledCombo.SelectedItem as string;
            if (ledMode == c_LedModeOn)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.ON, LedMode.NoChange, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeOff)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.OFF, LedMode.NoChange, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeBlinkCh0)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.BLINK_CH0, LedMode.NoChange, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeBlinkCh1)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.BLINK_CH1, LedMode.NoChange, LedMode.NoChange);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Slot 3 handler; the chosen mode goes in the third position and NoChange in the others.
        /// </summary>
        private void comboBoxLed3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;
            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }
            ComboBox ledCombo = comboBoxLed3;
            string ledMode = ledCombo.SelectedItem as string;
            if (ledMode == c_LedModeOn)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.ON, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeOff)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.OFF, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeBlinkCh0)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH0, LedMode.NoChange);
            }
            else if (ledMode == c_LedModeBlinkCh1)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH1, LedMode.NoChange);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Slot 4 handler; the chosen mode goes in the fourth position and NoChange in the others.
        /// </summary>
        private void comboBoxLed4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;
            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }
            ComboBox ledCombo = comboBoxLed4;
            string ledMode = ledCombo.SelectedItem as string;
            if (ledMode == c_LedModeOn)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.ON);
            }
            else if (ledMode == c_LedModeOff)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.OFF);
            }
            else if (ledMode == c_LedModeBlinkCh0)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH0);
            }
            else if (ledMode == c_LedModeBlinkCh1)
            {
                m_cameraWindow.m_vfuCameraObject.LedModeSet(connector, LedMode.NoChange, LedMode.NoChange, LedMode.NoChange, LedMode.BLINK_CH1);
            }
            else
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Sends the blink channel 0 PWM value to the selected connector as a byte, dropping any
        /// fraction.
        /// </summary>
        private void sliderPwmCh0_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;

            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }

            m_cameraWindow.m_vfuCameraObject.LedPwmSet(connector, LedMode.BLINK_CH0, (byte)e.NewValue);
        }

        /// <summary>
        /// Sends the blink channel 0 prescaler to the selected connector as a byte.
        /// </summary>
        private void sliderPrescalerCh0_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;

            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }

            m_cameraWindow.m_vfuCameraObject.LedPrescalerSet(connector, LedMode.BLINK_CH0, (byte)e.NewValue);

        }

        /// <summary>
        /// Sends the blink channel 1 PWM value to the selected connector as a byte.
        /// </summary>
        private void sliderPwmCh1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;
            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }
            m_cameraWindow.m_vfuCameraObject.LedPwmSet(connector, LedMode.BLINK_CH1, (byte)e.NewValue);

        }

        /// <summary>
        /// Sends the blink channel 1 prescaler to the selected connector as a byte.
        /// </summary>
        private void sliderPreScalerCh1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            LedTarget connector;
            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
            {
                connector = LedTarget.RING_CONNECTOR;
            }
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
            {
                connector = LedTarget.BACKSIDE_CONECTOR;
            }
            else
            {
                throw new NotImplementedException();
            }
            m_cameraWindow.m_vfuCameraObject.LedPrescalerSet(connector, LedMode.BLINK_CH1, (byte)e.NewValue);

        }

        /// <summary>
        /// Starts the rotate demo. It records the dwell time and target, saves the four current LED
        /// modes for restoring later, then starts the background loop.
        /// </summary>
        private void checkBoxRotateDemo_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            sliderRotateDemo.IsEnabled = true;
            // The slider value is read as milliseconds. Example: 250 lights each LED for about 250
            // ms, so one full rotation takes about one second.
            t_time = (ushort)sliderRotateDemo.Value;
            // The target is fixed at start and passed to the thread, so switching the target combo
            // while the demo runs does not move the rotation.
            if ((comboBoxLedTarget.SelectedItem as string) == c_LedRingConnector)
                m_ledTargetLedDemo = LedTarget.RING_CONNECTOR;
            else if ((comboBoxLedTarget.SelectedItem as string) == c_LedBacksideConnector)
                m_ledTargetLedDemo = LedTarget.BACKSIDE_CONECTOR;
            else
            {
                throw new NotImplementedException();
            }
            // Saves the modes before the thread starts changing them; checkBoxRotateDemo_Unchecked
            // writes these back.
            m_cameraWindow.m_vfuCameraObject.LedModeGet(m_ledTargetLedDemo, out m_ledModeLedDemo[0], out m_ledModeLedDemo[1], out m_ledModeLedDemo[2], out m_ledModeLedDemo[3]);

            // Set before Start so the thread's first check of the loop flag sees true.
            bRunning = true;
            this.tXfers = new Thread(this.RingLightThread);
            // A background thread does not keep the process alive if the application exits while
            // the demo is running.
            this.tXfers.IsBackground = true;
            this.tXfers.Priority = ThreadPriority.Normal;
            this.tXfers.Start(m_ledTargetLedDemo);

             bRunning = true;
        }

        #region Thread Sequence

        /// <summary>
        /// Lights one LED at a time on the given connector, with the other three OFF, cycling LED 0
        /// to 3 for as long as bRunning is true. The flag is only checked after all four steps.
        /// </summary>
        void RingLightThread(Object data)
        {
            // The boxed LedTarget passed to Start is unboxed here; it is the value saved in
            // m_ledTargetLedDemo.
            LedTarget ledTarget = (LedTarget)data;

            while (bRunning)
            {
                // LED0 ON
                m_cameraWindow.m_vfuCameraObject.LedModeSet(ledTarget, LedMode.ON, LedMode.OFF, LedMode.OFF, LedMode.OFF);
                // The sleep runs while holding m_sync. A slider release therefore waits for the
                // current step to end, and the next step uses the new time.
                lock (m_sync) Thread.Sleep(t_time);
                // LED1 ON
                m_cameraWindow.m_vfuCameraObject.LedModeSet(ledTarget, LedMode.OFF, LedMode.ON, LedMode.OFF, LedMode.OFF);
                lock (m_sync) Thread.Sleep(t_time);
                // LED2 ON
                m_cameraWindow.m_vfuCameraObject.LedModeSet(ledTarget, LedMode.OFF, LedMode.OFF, LedMode.ON, LedMode.OFF);
                lock (m_sync) Thread.Sleep(t_time);
                // LED3 ON
                m_cameraWindow.m_vfuCameraObject.LedModeSet(ledTarget, LedMode.OFF, LedMode.OFF, LedMode.OFF, LedMode.ON);
                lock (m_sync) Thread.Sleep(t_time);

            }
        }


        #endregion

        /// <summary>
        /// Stops the demo and puts back the LED modes that were active when it started.
        /// </summary>
        private void checkBoxRotateDemo_Unchecked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            // Clearing the flag lets the loop leave after its current cycle; the 100 ms wait gives
            // it a moment to do so.
            bRunning = false;
            Thread.Sleep(100);
            // Nothing to stop or restore if the demo was never started.
            if (tXfers == null)
                return;
            // A thread still running after the wait is aborted and joined, so no further loop step
            // can overwrite the restore below.
            if (tXfers.IsAlive)
            {
                tXfers.Abort();
                tXfers.Join();
                tXfers = null;
            }
            // Writes back the four modes saved at start, on the connector the demo used.
            m_cameraWindow.m_vfuCameraObject.LedModeSet(
                m_ledTargetLedDemo,
                m_ledModeLedDemo[0],
                m_ledModeLedDemo[1],
                m_ledModeLedDemo[2],
                m_ledModeLedDemo[3]);
            // The dwell slider is only active while the demo runs.
            sliderRotateDemo.IsEnabled = false;
        }


        /// <summary>
        /// The dwell time is taken only when the mouse button is released, not on every slider
        /// move. It is written under m_sync, so it waits for any sleep in progress on the demo
        /// thread.
        /// </summary>
        private void sliderRotateDemo_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (INIT_NoEvents) return;
            lock (m_sync)
            {
                t_time = (ushort)sliderRotateDemo.Value;
            }
        }
        #endregion



        #region Asynchronous Image Transfers
        /// <summary>
        /// The Sync and Async radio buttons switch the camera's image transfer mode; the Sync
        /// handler passes false, the Async handler true.
        /// </summary>
        private void radioButtonSync_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.AsynchronousImageTransferSet(false);
        }

        private void radioButtonAsync_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            m_cameraWindow.m_vfuCameraObject.AsynchronousImageTransferSet(true);
        }
        #endregion

        /// <summary>
        /// Asks for confirmation, then resets the camera and closes its camera window. After a
        /// reset the camera window must be reopened by hand.
        /// </summary>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            try
            {
                if (MessageBox.Show("Reset Camera? Camera window will be closed and must be manually reopened.", "Reset Camera.", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The camera window is closed only after the reset call returns without
                    // throwing; an exception is shown and the window stays open.
                    m_cameraWindow.m_vfuCameraObject.ResetCameraPerform();
                    m_cameraWindow.Close();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message);
            }
        }

        #region VFU.M033 feature: VerticalBlankingLines

        /// <summary>
        /// Sends the line count to the camera, then reads it back so the text box shows the value
        /// the camera actually holds, which may differ from the slider.
        /// </summary>
        private void slider_VerticalBlankingLines_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents) return;
            try
            {
                // The slider value is converted to Int32, dropping any fraction.
                m_cameraWindow.m_vfuCameraObject.VerticalBlankingLinesSet((Int32)(sliderVerticalBlankingLines.Value));
                Int32 verticalBlankingLines = 0;
                m_cameraWindow.m_vfuCameraObject.VerticalBlankingLinesGet(out verticalBlankingLines);
                textBoxVerticalBlankingLines.Text = verticalBlankingLines.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        #endregion
        #region AutoSize
        /// <summary>
        /// Turns automatic sizing back on when an expander collapses, so the window shrinks to fit
        /// the remaining content, even after the user resized it by hand.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            SizeToContent = SizeToContent.WidthAndHeight;
        }


        #endregion



        /// <summary>
        /// Unless the camera window has set m_CloseCameraWindows, closing is cancelled and the
        /// window is only hidden. The same instance, with its state, can then be shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (m_cameraWindow.m_CloseCameraWindows == false)
            {
                e.Cancel = true;
                this.Visibility = System.Windows.Visibility.Hidden;
            }
        }

 
        /// <summary>
        /// Only shows a notice; this window makes no camera call for reconnect.
        /// </summary>
        private void button_Reconnect_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents) return;
            try
            {
                MessageBox.Show("Reconnect is not available for this camera.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message);
            }
        }




    }
}
