/*
 * Builds a WPF window that shows and changes a camera's auto brightness, integration time and gain
 * through the camera object held by the owning CameraWindow. The constructor asks the camera which
 * features it reports as supported. It fills the combo boxes and sets slider ranges and values,
 * and it collapses expanders or rows for features the camera rejects. Each control handler writes
 * the new value to the camera and then reads values back to refresh the text boxes beside it. All
 * handlers share the INIT_NoEvents flag, which is raised while the code itself moves controls so
 * those programmatic changes are not sent back to the camera. Closing the window only hides it
 * unless the owner has flagged its windows for closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VFU.SelfDescribingInformation;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// Lógica de interacción para WindowBrightnessControl.xaml
    /// </summary>
    public partial class WindowBrightnessControl : Window
    {
        /// <summary>
        /// Guard flag checked first by the value-changed and selection handlers: while it is true
        /// they return at once. It is set around the constructor's reads and around code that
        /// mirrors one slider into others, so that setting IsChecked, SelectedIndex or Slider.Value
        /// from code does not write to the camera.
        /// </summary>
        private bool INIT_NoEvents;
        /// <summary>
        /// Owning window; every camera call goes through its m_vfuCameraObject, and its
        /// m_CloseCameraWindows flag decides in Window_Closing whether this window really closes.
        /// </summary>
        private CameraWindow m_cameraWindow;
        /// <summary>
        /// Item text for the "off" choice in both combo boxes; the switch in
        /// comboBoxAecAgc_SelectionChanged and the comparisons against SelectedItem and
        /// SelectionBoxItem match on this exact string.
        /// </summary>
        private const string c_Off = "Off";

        /// <summary>
        /// Order matters here: auto brightness is set up first, then integration time, then gain,
        /// all while INIT_NoEvents is true, so none of the control changes made during setup reach
        /// the camera.
        /// </summary>
        public WindowBrightnessControl(CameraWindow cameraWindow)
        {
            InitializeComponent();

            m_cameraWindow = cameraWindow;

            #region AUTO BRIGHTNESS CONTROL

            // Raised before any control is touched, because IsChecked, SelectedIndex and
            // Slider.Value assignments below would otherwise run their handlers and write to the
            // camera.
            INIT_NoEvents = true;
            bool setOk;
            // The overload with the out flag decides whether auto brightness is offered at all;
            // when the flag comes back false the whole auto brightness expander is collapsed
            // below.
            m_cameraWindow.m_vfuCameraObject.AutoBrightnessEnableSet(true, out setOk);

            if (setOk)
            {
                bool abEnabled;
                // The state is read back rather than assumed from the set call, so the checkbox
                // shows what the camera reports.
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessEnableGet(out abEnabled);

                if (abEnabled == true)
                {
                    // While auto brightness is on, the AEC/AGC choices and the measure ROI group
                    // stay locked, matching what checkBoxAutoBrightnessEnable_Checked does at run
                    // time.
                    checkBoxAutoBrightnessEnable.IsChecked = true;

                    groupBoxMeasureRoi.IsEnabled = false;

                    comboBoxAec.IsEnabled = false;
                    comboBoxAgc.IsEnabled = false;
                }
                else
                {
                    checkBoxAutoBrightnessEnable.IsChecked = false;
                    GridIntegrationTime.IsEnabled = true;
                    GridGain.IsEnabled = true;
                    comboBoxAec.IsEnabled = true;
                    comboBoxAgc.IsEnabled = true;
                }

                // RESET COMBOBOXES
                comboBoxAec.Items.Add(c_Off);
                // Off is always item 0 and is selected first, so each box has a valid selection
                // even when the camera accepts neither Software nor Hardware.
                comboBoxAec.SelectedIndex = 0;

                // Each mode is tried with the out flag, and a box item is added only when the
                // camera reports success. The added strings must match the "Software"/"Hardware"
                // cases in comboBoxAecAgc_SelectionChanged.
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlSet(VFU.Target.SOFTWARE, VFU.Target.NONE,
                    out setOk);
                if (setOk)
                {
                    comboBoxAec.Items.Add("Software");
                }

                m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlSet(VFU.Target.HARDWARE, VFU.Target.NONE,
                    out setOk);
                if (setOk)
                {
                    comboBoxAec.Items.Add("Hardware");
                }

                // Same probing for the gain axis: the AEC argument is NONE and the AGC argument is
                // the candidate target.
                comboBoxAgc.Items.Add(c_Off);
                comboBoxAgc.SelectedIndex = 0;

                m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlSet(VFU.Target.NONE, VFU.Target.SOFTWARE,
                    out setOk);
                if (setOk)
                {
                    comboBoxAgc.Items.Add("Software");
                }

                m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlSet(VFU.Target.NONE, VFU.Target.HARDWARE,
                    out setOk);
                if (setOk)
                {
                    comboBoxAgc.Items.Add("Hardware");
                }

                // AEC/AGC boxes update
                if ((comboBoxAec.Items.Count > 1) || (comboBoxAgc.Items.Count > 1))
                {
                    // set AEC
                    m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlGet(out VFU.Target aec_select,
                        out VFU.Target agc_select);
                    // The current modes are read after every probe has run. Any target other than
                    // SOFTWARE or HARDWARE is shown as Off.
                    if (aec_select == VFU.Target.SOFTWARE)
                    {
                        comboBoxAec.SelectedItem = "Software";
                    }
                    else if (aec_select == VFU.Target.HARDWARE)
                    {
                        comboBoxAec.SelectedItem = "Hardware";
                    }
                    else
                    {
                        comboBoxAec.SelectedItem = c_Off;
                    }

                    // set AGC
                    if (agc_select == VFU.Target.SOFTWARE)
                    {
                        comboBoxAgc.SelectedItem = "Software";
                    }
                    else if (agc_select == VFU.Target.HARDWARE)
                    {
                        comboBoxAgc.SelectedItem = "Hardware";
                    }
                    else
                    {
                        comboBoxAgc.SelectedItem = c_Off;
                    }

                    // With auto brightness on, only the manual control that automation drives is
                    // locked. For example, AEC Software with AGC Off disables the integration time
                    // grid but leaves the gain grid usable.
                    if (abEnabled == true)
                    {
                        if ((string)comboBoxAec.SelectedItem != c_Off)
                        {
                            GridIntegrationTime.IsEnabled = false;
                        }
                        if ((string)comboBoxAgc.SelectedItem != c_Off)
                        {
                            GridGain.IsEnabled = false;
                        }
                    }

                    // SPEED FACTOR update
                    double newValue = 0;
                    // This overload is called with a placeholder 0 only for its success flag and
                    // range info; the current value comes from the single-out overload inside the
                    // branch.
                    m_cameraWindow.m_vfuCameraObject.AutoBrightnessSpeedFactorGet(newValue,
                        out setOk,
                        out AutoBrightnessSpeedFactorInfo speedInfo);
                    if (setOk)
                    {
                        m_cameraWindow.m_vfuCameraObject.AutoBrightnessSpeedFactorGet(out newValue);
                        // Minimum and Maximum are set before Value because a WPF Slider coerces
                        // Value into its current range, so setting Value first could clamp it
                        // against the old limits.
                        sliderSpeedFactor.Minimum = speedInfo.SpeedFactor.MinValue;
                        sliderSpeedFactor.Maximum = speedInfo.SpeedFactor.MaxValue;
                        sliderSpeedFactor.Value = newValue;
                        textBoxSpeedFactor.Text = newValue.ToString();

                        labelABSpeedFactor.IsEnabled = true;
                        sliderSpeedFactor.IsEnabled = true;
                    }
                    else
                    {
                        labelABSpeedFactor.IsEnabled = false;
                        sliderSpeedFactor.IsEnabled = false;
                        textBoxSpeedFactor.IsEnabled = false;
                    }

                    // TARGET BRIGHTNESS update
                    double newTarget = 0;
                    // Same pattern as the speed factor: first call for the flag and range, second
                    // call for the value actually in effect.
                    m_cameraWindow.m_vfuCameraObject.AutoBrightnessTargetBrightnessGet(0, out setOk,
                        out AutoBrightnessTargetBrightnessInfo targetInfo);
                    if (setOk)
                    {
                        m_cameraWindow.m_vfuCameraObject.AutoBrightnessTargetBrightnessGet(out newTarget);
                        sliderTargetBrightness.Minimum = targetInfo.TargetBrightness.MinValue;
                        sliderTargetBrightness.Maximum = targetInfo.TargetBrightness.MaxValue;
                        sliderTargetBrightness.Value = newTarget;
                        textBoxTargetBrightness.Text = newTarget.ToString();

                        labelABTarget.IsEnabled = true;
                        sliderTargetBrightness.IsEnabled = true;
                    }
                    else
                    {
                        labelABTarget.IsEnabled = false;
                        sliderTargetBrightness.IsEnabled = false;
                        textBoxTargetBrightness.IsEnabled = false;
                    }

                    //ROI - Target 
                    ReadAndUpdateAutoBrightnessRoi();
                }

                #endregion
            }
            else
            {
                // When enabling auto brightness fails, none of its controls are shown, but
                // integration time and gain are still set up below.
                ExpanderAutoBrightness.Visibility = Visibility.Collapsed;
            }

            #region INTEGRATION TIME

            // Integration time and gain are read whether or not auto brightness exists, still
            // under the guard so that filling the sliders writes nothing back.
            ReadIntegrationAndUpdateIntegrationSlider();

            #endregion

            #region GAIN

            ReadGainsandSetGainSlider();

            #endregion

            // Cleared only after all controls hold camera values; from here on, user changes go to
            // the camera.
            INIT_NoEvents = false;
        }


        /// <summary>
        /// Shared by both combo boxes, told apart by sender. The chosen text is mapped to a target,
        /// and that axis is written with NONE passed for the other. Both modes are then read back
        /// to re-sync the two boxes, and the speed factor and target brightness controls are
        /// refreshed.
        /// </summary>
        private void comboBoxAecAgc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while the constructor fills and preselects the boxes, so adding items and
            // setting SelectedIndex sends nothing to the camera.
            if (INIT_NoEvents)
                return;

            VFU.Target target;
            // AddedItems[0] is the newly selected item; text that is not one of the three known
            // strings throws.
            switch (e.AddedItems[0].ToString())
            {
                case "Software":
                    target = VFU.Target.SOFTWARE;
                    break;
                case "Hardware":
                    target = VFU.Target.HARDWARE;
                    break;
                // Off maps to OFF, not NONE; NONE is what this handler passes for the axis that is
                // not being changed.
                case c_Off:
                    target = VFU.Target.OFF;
                    break;
                default:
                    throw new NotImplementedException("Unknown target type for auto brightness control.");
            }

            // Any exception from the write is swallowed here; the readback that follows then shows
            // whatever mode the camera reports.
            try
            {
                if (sender.Equals(comboBoxAec))
                {
                    m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlSet(target, VFU.Target.NONE);
                }
                else if (sender.Equals(comboBoxAgc))
                {
                    m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlSet(VFU.Target.NONE, target);
                }
                else
                {
                    throw new NotSupportedException("Unknown target selection for auto brightness control.");
                }
            }
            catch (Exception)
            {

            }

            // refresh/update combobox items based on current camera state
            m_cameraWindow.m_vfuCameraObject.AutoBrightnessControlGet(out VFU.Target aec_select, out VFU.Target agc_select);
            // The guard is not raised here, so if the read-back mode differs from the current
            // selection, setting SelectedItem runs this handler again with the camera's own
            // target.
            if(aec_select == VFU.Target.SOFTWARE)
            {
                comboBoxAec.SelectedItem = "Software";
            }
            else if (aec_select == VFU.Target.HARDWARE)
            {
                comboBoxAec.SelectedItem = "Hardware";
            }
            else
            {
                comboBoxAec.SelectedItem = c_Off;
            }

            if (agc_select == VFU.Target.SOFTWARE)
            {
                comboBoxAgc.SelectedItem = "Software";
            }
            else if (agc_select == VFU.Target.HARDWARE)
            {
                comboBoxAgc.SelectedItem = "Hardware";
            }
            else
            {
                comboBoxAgc.SelectedItem = c_Off;
            }

            // SPEED FACTOR update
            double newValue = 0;
            // Speed factor support and range are queried again after every mode change, so the
            // slider, its limits and the text box are enabled or disabled to match the camera's
            // current answer.
            m_cameraWindow.m_vfuCameraObject.AutoBrightnessSpeedFactorGet(newValue, 
                out bool setOk, 
                out AutoBrightnessSpeedFactorInfo speedInfo);
            if (setOk)
            {
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessSpeedFactorGet(out newValue);
                sliderSpeedFactor.Minimum = speedInfo.SpeedFactor.MinValue;
                sliderSpeedFactor.Maximum = speedInfo.SpeedFactor.MaxValue;
                sliderSpeedFactor.Value = newValue;
                textBoxSpeedFactor.Text = newValue.ToString();

                labelABSpeedFactor.IsEnabled = true;
                sliderSpeedFactor.IsEnabled = true;
                textBoxSpeedFactor.IsEnabled = true;
            }
            else
            {
                labelABSpeedFactor.IsEnabled = false;
                sliderSpeedFactor.IsEnabled = false;
                textBoxSpeedFactor.IsEnabled = false;
            }


            // TARGET BRIGHTNESS update
            double newTarget = 0;
            // Same refresh for target brightness: the flag and limits come from the first call,
            // and the value comes from the single-out overload.
            m_cameraWindow.m_vfuCameraObject.AutoBrightnessTargetBrightnessGet(newTarget, out setOk, out AutoBrightnessTargetBrightnessInfo targetInfo);
            if (setOk)
            {
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessTargetBrightnessGet(out newTarget);
                sliderTargetBrightness.Minimum = targetInfo.TargetBrightness.MinValue;
                sliderTargetBrightness.Maximum = targetInfo.TargetBrightness.MaxValue;
                sliderTargetBrightness.Value = newTarget;
                textBoxTargetBrightness.Text = newTarget.ToString();

                labelABTarget.IsEnabled = true;
                sliderTargetBrightness.IsEnabled = true;
                textBoxTargetBrightness.IsEnabled = true;
            }
            else
            {
                labelABTarget.IsEnabled = false;
                sliderTargetBrightness.IsEnabled = false;
                textBoxTargetBrightness.IsEnabled = false;
            }
        }

        /// <summary>
        /// Turns auto brightness on. The manual grid for an axis is disabled only when that axis's
        /// combo box shows something other than Off. The mode boxes and the ROI group are locked
        /// either way.
        /// </summary>
        private void checkBoxAutoBrightnessEnable_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;

            try
            {
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessEnableSet(true);

                // SelectionBoxItem is the item shown in the closed combo box, that is, the current
                // choice.
                if ((string)comboBoxAec.SelectionBoxItem != c_Off)
                {
                    GridIntegrationTime.IsEnabled = false;
                }

                if ((string)comboBoxAgc.SelectionBoxItem != c_Off)
                {
                    GridGain.IsEnabled = false;
                }

                comboBoxAec.IsEnabled = false;
                comboBoxAgc.IsEnabled = false;

                groupBoxMeasureRoi.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // Unticking here runs checkBoxAutoBrightnessEnable_Unchecked, because the guard is
                // down; that handler calls AutoBrightnessEnableSet(false) and re-enables the
                // manual controls.
                checkBoxAutoBrightnessEnable.IsChecked = false;
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns auto brightness off, unlocks every manual control and the ROI group, then rereads
        /// gain and integration time so the sliders show the values the camera holds now.
        /// </summary>
        private void checkBoxAutoBrightnessEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;

            try
            {
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessEnableSet(false);

                GridIntegrationTime.IsEnabled = true;
                GridGain.IsEnabled = true;
                comboBoxAec.IsEnabled = true;
                comboBoxAgc.IsEnabled = true;

                groupBoxMeasureRoi.IsEnabled = true;

                // get integration time
                INIT_NoEvents = true;
                // The rereads run under the guard so that moving the sliders does not write those
                // same values back. The finally block lowers the flag even if a read throws, which
                // keeps the other handlers working.
                try
                {
                    ReadGainsandSetGainSlider();
                    ReadIntegrationAndUpdateIntegrationSlider();
                }
                finally
                {
                    INIT_NoEvents = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the slider value unchanged and shows it with two decimals; for example, 1.234 is
        /// shown as "1.23".
        /// </summary>
        private void sliderSpeedFactor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            try
            {
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessSpeedFactorSet(sliderSpeedFactor.Value);
                textBoxSpeedFactor.Text = String.Format("{0:0.00}", sliderSpeedFactor.Value);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Same as the speed factor: the slider value goes to the camera, then appears with two
        /// decimals, and failures are shown in a message box.
        /// </summary>
        private void sliderTargetBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            try
            {
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessTargetBrightnessSet(sliderTargetBrightness.Value);
                textBoxTargetBrightness.Text = String.Format("{0:0.00}", sliderTargetBrightness.Value);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Builds the ROI from the four text boxes. The camera call comes after all four parses, so
        /// empty or non-numeric text in any box sends nothing and shows the parse error instead.
        /// </summary>
        private void buttonMRoiSet_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;

            System.Drawing.Rectangle newRoi = new System.Drawing.Rectangle();

            try
            {
                newRoi.X = Int32.Parse(textBoxAbRoiXstart.Text);
                newRoi.Y = Int32.Parse(textBoxAbRoiYstart.Text);
                newRoi.Width = Int32.Parse(textBoxAbRoiWidth.Text);
                newRoi.Height = Int32.Parse(textBoxAbRoiHeight.Text);

                m_cameraWindow.m_vfuCameraObject.AutoBrightnessRoiSet(newRoi);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Rereads the ROI from the camera into the four text boxes, overwriting any unsent edits.
        /// </summary>
        private void buttonMRoiGet_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;

            ReadAndUpdateAutoBrightnessRoi();
        }

        /// <summary>
        /// Fills the gain rows. Each of the six channels is first probed through the GainSet
        /// overload with out flags, and the results are stored in arrays indexed by the cast
        /// channel value. Rows whose channels are unsupported are collapsed, and supported rows get
        /// their register range, register value and converted value.
        /// </summary>
        private void ReadGainsandSetGainSlider()
        {
            // GET ALL AGAIN
            int initGain = 0;
            double virtGain = 0.0;

            // Six entries indexed by (int)VFU.Gain, so each of the six channels used below must
            // cast to a value from 0 to 5.
            GainRegInfo[] gainInfo = new GainRegInfo[6];
            bool[] gainSupported = new bool[6];

            // Called with 0 as the value and used for the supported flag and the register range in
            // gainInfo; current values are fetched with GainGet further down.
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GLOBAL, initGain, out gainSupported[(int)VFU.Gain.GLOBAL],
                out gainInfo[(int)VFU.Gain.GLOBAL]);
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.RED, initGain, out gainSupported[(int)VFU.Gain.RED],
                out gainInfo[(int)VFU.Gain.RED]);
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN, initGain,
                out gainSupported[(int)VFU.Gain.GREEN],
                out gainInfo[(int)VFU.Gain.GREEN]);
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN_RED, initGain,
                out gainSupported[(int)VFU.Gain.GREEN_RED], out gainInfo[(int)VFU.Gain.GREEN_RED]);
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN_BLUE, initGain,
                out gainSupported[(int)VFU.Gain.GREEN_BLUE], out gainInfo[(int)VFU.Gain.GREEN_BLUE]);
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.BLUE, initGain, out gainSupported[(int)VFU.Gain.BLUE],
                out gainInfo[(int)VFU.Gain.BLUE]);

            // ENABLE/DISABLE SLIDERS
            if ((gainSupported[(int)VFU.Gain.GLOBAL] == false)
                && (gainSupported[(int)VFU.Gain.RED] == false)
                && (gainSupported[(int)VFU.Gain.GREEN] == false)
                && (gainSupported[(int)VFU.Gain.GREEN_RED] == false)
                && (gainSupported[(int)VFU.Gain.GREEN_BLUE] == false)
                && (gainSupported[(int)VFU.Gain.BLUE] == false))
            {
                // No supported channel at all hides the whole gain expander.
                ExpanderGain.Visibility = Visibility.Collapsed;
            }
            else
            {
                // GLOBAL
                if (gainSupported[(int)VFU.Gain.GLOBAL] == false)
                {
                    slider_Gain_Global.Visibility = Visibility.Collapsed;
                    textBox_SliderGain_Global.Visibility = Visibility.Collapsed;
                    textBox_SliderGainReg_Global.Visibility = Visibility.Collapsed;
                    labelGlobal.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Range first, then value, because the Slider coerces Value into its range.
                    slider_Gain_Global.Minimum = gainInfo[(int)VFU.Gain.GLOBAL].gainRegValue.MinValue;
                    slider_Gain_Global.Maximum = gainInfo[(int)VFU.Gain.GLOBAL].gainRegValue.MaxValue;

                    // The int overload gives the register value shown in the Reg text box; the
                    // double overload below gives the value shown in the other box.
                    m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GLOBAL, out initGain);
                    slider_Gain_Global.Value = initGain;
                    textBox_SliderGainReg_Global.Text = initGain.ToString();

                    m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GLOBAL, out virtGain);
                    textBox_SliderGain_Global.Text = virtGain.ToString();
                }

                // RED
                if (gainSupported[(int)VFU.Gain.RED] == false)
                {
                    slider_Gain_Red.Visibility = Visibility.Collapsed;
                    textBox_SliderGain_Red.Visibility = Visibility.Collapsed;
                    textBox_SliderGainReg_Red.Visibility = Visibility.Collapsed;
                    labelRed.Visibility = Visibility.Collapsed;
                }
                else
                {
                    slider_Gain_Red.Minimum = gainInfo[(int)VFU.Gain.RED].gainRegValue.MinValue;
                    slider_Gain_Red.Maximum = gainInfo[(int)VFU.Gain.RED].gainRegValue.MaxValue;

                    m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.RED, out initGain);
                    slider_Gain_Red.Value = initGain;
                    textBox_SliderGainReg_Red.Text = initGain.ToString();

                    m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.RED, out virtGain);
                    textBox_SliderGain_Red.Text = virtGain.ToString();
                }

                // GREEN or GREEN_RED and GREEN_BLUE
                if ((gainSupported[(int)VFU.Gain.GREEN] == false)
                    && ((gainSupported[(int)VFU.Gain.GREEN_RED] == false) || (gainSupported[(int)VFU.Gain.GREEN_BLUE] == false)))
                {
                    // Both green rows are hidden when GREEN is unsupported and at least one of
                    // GREEN_RED or GREEN_BLUE is also unsupported.
                    slider_Gain_GreenRed.Visibility = Visibility.Collapsed;
                    textBox_SliderGain_GreenRed.Visibility = Visibility.Collapsed;
                    textBox_SliderGainReg_GreenRed.Visibility = Visibility.Collapsed;
                    labelGreenRed.Visibility = Visibility.Collapsed;

                    slider_Gain_GreenBlue.Visibility = Visibility.Collapsed;
                    textBox_SliderGain_GreenBlue.Visibility = Visibility.Collapsed;
                    textBox_SliderGainReg_GreenBlue.Visibility = Visibility.Collapsed;
                    labelGreenBlue.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // When a single GREEN channel exists, it drives both green rows. For example,
                    // GREEN supported gives both sliders GREEN's range and the same register
                    // value, and the GreenRed/GreenBlue handlers then keep the two rows mirrored.
                    if (gainSupported[(int)VFU.Gain.GREEN] == true)
                    {
                        slider_Gain_GreenRed.Minimum = gainInfo[(int)VFU.Gain.GREEN].gainRegValue.MinValue;
                        slider_Gain_GreenRed.Maximum = gainInfo[(int)VFU.Gain.GREEN].gainRegValue.MaxValue;
                        slider_Gain_GreenBlue.Minimum = gainInfo[(int)VFU.Gain.GREEN].gainRegValue.MinValue;
                        slider_Gain_GreenBlue.Maximum = gainInfo[(int)VFU.Gain.GREEN].gainRegValue.MaxValue;

                        m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN, out initGain);
                        slider_Gain_GreenRed.Value = initGain;
                        slider_Gain_GreenBlue.Value = initGain;
                        textBox_SliderGainReg_GreenRed.Text = initGain.ToString();
                        textBox_SliderGainReg_GreenBlue.Text = initGain.ToString();

                        m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN, out virtGain);
                        textBox_SliderGain_GreenRed.Text = virtGain.ToString();
                        textBox_SliderGain_GreenBlue.Text = virtGain.ToString();
                    }
                    else if ((gainSupported[(int)VFU.Gain.GREEN_RED] == true) && (gainSupported[(int)VFU.Gain.GREEN_BLUE] == true))
                    {
                        // Split case: GREEN is unsupported but GREEN_RED and GREEN_BLUE both are,
                        // so each row reads its own channel value.
                        slider_Gain_GreenRed.Minimum = gainInfo[(int)VFU.Gain.GREEN_RED].gainRegValue.MinValue;
                        slider_Gain_GreenRed.Maximum = gainInfo[(int)VFU.Gain.GREEN_RED].gainRegValue.MaxValue;

                        m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN_RED, out initGain);
                        slider_Gain_GreenRed.Value = initGain;
                        textBox_SliderGainReg_GreenRed.Text = initGain.ToString();

                        m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN_RED, out virtGain);
                        textBox_SliderGain_GreenRed.Text = virtGain.ToString();


                        // The green-blue slider takes its limits from the GREEN_RED entry of
                        // gainInfo, and its value comes from GREEN_BLUE.
                        slider_Gain_GreenBlue.Minimum = gainInfo[(int)VFU.Gain.GREEN_RED].gainRegValue.MinValue;
                        slider_Gain_GreenBlue.Maximum = gainInfo[(int)VFU.Gain.GREEN_RED].gainRegValue.MaxValue;

                        m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN_BLUE, out initGain);
                        slider_Gain_GreenBlue.Value = initGain;
                        textBox_SliderGainReg_GreenBlue.Text = initGain.ToString();

                        m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN_BLUE, out virtGain);
                        textBox_SliderGain_GreenBlue.Text = virtGain.ToString();
                    }
                    else
                    {
                        throw new NotImplementedException("Initialization error. Supported mismatch for gains.");
                    }
                }

                // BLUE
                if (gainSupported[(int)VFU.Gain.BLUE] == false)
                {
                    slider_Gain_Blue.Visibility = Visibility.Collapsed;
                    textBox_SliderGain_Blue.Visibility = Visibility.Collapsed;
                    textBox_SliderGainReg_Blue.Visibility = Visibility.Collapsed;
                    labelBlue.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Blue row, filled the same way as red: range, then register value, then
                    // converted value.
                    slider_Gain_Blue.Minimum = gainInfo[(int)VFU.Gain.BLUE].gainRegValue.MinValue;
                    slider_Gain_Blue.Maximum = gainInfo[(int)VFU.Gain.BLUE].gainRegValue.MaxValue;

                    m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.BLUE, out initGain);
                    slider_Gain_Blue.Value = initGain;
                    textBox_SliderGainReg_Blue.Text = initGain.ToString();

                    m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.BLUE, out virtGain);
                    textBox_SliderGain_Blue.Text = virtGain.ToString();
                }
            }
        }

        /// <summary>
        /// Integration time is shown only when both the set and get overloads with out flags report
        /// support. The range comes from the set info. The int read fills the register box, and the
        /// double read is divided by 1000 and shown with two decimals, so 12500 becomes "12.50".
        /// </summary>
        private void ReadIntegrationAndUpdateIntegrationSlider()
        {
            int initIntegration = 0;
            IntegrationTimeRegInfo infoIntSet, infoIntGet;
            bool supportedIntegrationSet, supportedIntegrationGet;
            m_cameraWindow.m_vfuCameraObject.IntegrationTimeSet(initIntegration, out supportedIntegrationSet, out infoIntSet);
            m_cameraWindow.m_vfuCameraObject.IntegrationTimeGet(initIntegration, out supportedIntegrationGet, out infoIntGet);

            if (supportedIntegrationSet && supportedIntegrationGet)
            {
                m_cameraWindow.m_vfuCameraObject.IntegrationTimeGet(out initIntegration);
                slider_IntegrationTime.Minimum = infoIntSet.integrationRegValue.MinValue;
                slider_IntegrationTime.Maximum = infoIntSet.integrationRegValue.MaxValue;
                slider_IntegrationTime.Value = initIntegration;
                textbox_sliderintegrationtimereg.Text = initIntegration.ToString();

                m_cameraWindow.m_vfuCameraObject.IntegrationTimeGet(out double initIntegrationMS);
                textbox_sliderintegrationtime.Text = String.Format("{0:0.00}", initIntegrationMS / 1000);
            }
            else
            {
                ExpanderIntegrationTime.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The slider value is truncated to int before it is sent; for example, 1234.7 sends 1234.
        /// The double value read back is divided by 1000 and shown with three decimals, so 12500
        /// becomes "12.500".
        /// </summary>
        private void slider_IntegrationTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            m_cameraWindow.m_vfuCameraObject.IntegrationTimeSet((int)slider_IntegrationTime.Value);
            textbox_sliderintegrationtimereg.Text = ((int)slider_IntegrationTime.Value).ToString();

            m_cameraWindow.m_vfuCameraObject.IntegrationTimeGet(out double initIntegrationMS);
            textbox_sliderintegrationtime.Text = String.Format("{0:0.000}", initIntegrationMS / 1000);
        }

        /// <summary>
        /// Every key except Return turns the box red, marking the text as not yet applied. On
        /// Return, the text is multiplied by 1000 (the inverse of the display division) and sent;
        /// for example, 12.5 becomes 12500. A parse or camera error leaves the box red and shows
        /// the message.
        /// </summary>
        private void textbox_sliderintegrationtime_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    m_cameraWindow.m_vfuCameraObject.IntegrationTimeSet(Double.Parse(textbox_sliderintegrationtime.Text) * 1000);
                    m_cameraWindow.m_vfuCameraObject.IntegrationTimeGet(out int initIntTime);
                    // Setting the slider to the register value read back runs
                    // slider_IntegrationTime_ValueChanged when the value changes, which rewrites
                    // the register and refreshes both text boxes.
                    slider_IntegrationTime.Value = initIntTime;
                    textbox_sliderintegrationtime.Background = Brushes.White;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                textbox_sliderintegrationtime.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Return parses the text as an unsigned integer, so negative or non-numeric input raises
        /// an error shown in a message box. Other keys turn the box red until Return succeeds.
        /// </summary>
        private void textbox_sliderintegrationtimereg_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    uint intValue = UInt32.Parse(textbox_sliderintegrationtimereg.Text);
                    // The value is not sent directly. Moving the slider runs
                    // slider_IntegrationTime_ValueChanged, which writes to the camera; the slider
                    // first coerces the number into its Minimum–Maximum range.
                    slider_IntegrationTime.Value = intValue;
                    textbox_sliderintegrationtimereg.Background = Brushes.White;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                textbox_sliderintegrationtimereg.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Writes the global gain, then copies the slider position and converted value into the
        /// red, both green and blue rows under the guard, so their handlers do not send per-channel
        /// writes.
        /// </summary>
        private void slider_Gain_Global_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GLOBAL, (int)slider_Gain_Global.Value);
            textBox_SliderGainReg_Global.Text = ((int)slider_Gain_Global.Value).ToString();
            m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GLOBAL, out int regGain);
            textBox_SliderGainReg_Global.Text = ((int)slider_Gain_Global.Value).ToString();
            m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GLOBAL, out double gainRealValue);
            textBox_SliderGain_Global.Text = gainRealValue.ToString();

            // update the rest of gain controls. avoid events triggers.
            INIT_NoEvents = true;
            slider_Gain_Red.Value = slider_Gain_Global.Value;
            textBox_SliderGainReg_Red.Text = ((int)slider_Gain_Global.Value).ToString();
            textBox_SliderGain_Red.Text = gainRealValue.ToString();
            slider_Gain_GreenRed.Value = slider_Gain_Global.Value;
            textBox_SliderGainReg_GreenRed.Text = ((int)slider_Gain_Global.Value).ToString();
            textBox_SliderGain_GreenRed.Text = gainRealValue.ToString();
            slider_Gain_GreenBlue.Value = slider_Gain_Global.Value;
            textBox_SliderGainReg_GreenBlue.Text = ((int)slider_Gain_Global.Value).ToString();
            textBox_SliderGain_GreenBlue.Text = gainRealValue.ToString();
            slider_Gain_Blue.Value = slider_Gain_Global.Value;
            textBox_SliderGainReg_Blue.Text = ((int)slider_Gain_Global.Value).ToString();
            textBox_SliderGain_Blue.Text = gainRealValue.ToString();
            INIT_NoEvents = false;
        }

        /// <summary>
        /// Red only: sends the truncated slider value, shows it in the register box, and shows the
        /// converted value read back.
        /// </summary>
        private void slider_Gain_Red_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.RED, (int)slider_Gain_Red.Value);
            textBox_SliderGainReg_Red.Text = ((int)slider_Gain_Red.Value).ToString();
            m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.RED, out double gainRealValue);
            textBox_SliderGain_Red.Text = gainRealValue.ToString();
        }

        /// <summary>
        /// GREEN_RED and GREEN are re-probed with 0 on each change to decide the channel. The split
        /// GREEN_RED channel is used when supported. Otherwise the single GREEN channel is written
        /// and mirrored into the green-blue row under the guard. When neither is supported, the
        /// handler throws.
        /// </summary>
        private void slider_Gain_GreenRed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            // Api supports full gain Green or partial GreenRed/GreenBlue
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN_RED, 0,
                out bool supportedGreen_Red, out GainRegInfo dummy);
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN, 0,
                out bool supportedGreen, out GainRegInfo dummy2);

            if (supportedGreen_Red)
            {
                m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN_RED, (int)slider_Gain_GreenRed.Value);
                textBox_SliderGainReg_GreenRed.Text = ((int)slider_Gain_GreenRed.Value).ToString();
                m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN_RED, out double gainRealValueRed);
                textBox_SliderGain_GreenRed.Text = gainRealValueRed.ToString();
            }
            else if (supportedGreen)
            {
                m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN, (int)slider_Gain_GreenRed.Value);
                textBox_SliderGainReg_GreenRed.Text = ((int)slider_Gain_GreenRed.Value).ToString();
                m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN, out double gainRealValueRed);
                textBox_SliderGain_GreenRed.Text = gainRealValueRed.ToString();

                // Mirroring happens under the guard so the green-blue slider's handler does not
                // write GREEN a second time.
                INIT_NoEvents = true;
                //update green blue - avoid trigger
                slider_Gain_GreenBlue.Value = slider_Gain_GreenRed.Value;
                textBox_SliderGainReg_GreenBlue.Text = ((int)slider_Gain_GreenRed.Value).ToString();
                textBox_SliderGain_GreenBlue.Text = gainRealValueRed.ToString();
                INIT_NoEvents = false;
            }
            else
            {
                throw new NotImplementedException("slider_Gain_GreenRed_ValueChanged error. Green/GreenRed gain is not supported.");
            }
        }

        /// <summary>
        /// Blue only: same write-then-readback sequence as the red slider.
        /// </summary>
        private void slider_Gain_Blue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.BLUE, (int)slider_Gain_Blue.Value);
            textBox_SliderGainReg_Blue.Text = ((int)slider_Gain_Blue.Value).ToString();
            m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.BLUE, out double gainRealValue);
            textBox_SliderGain_Blue.Text = gainRealValue.ToString();
        }

        /// <summary>
        /// Mirror image of the green-red handler. The probe result stored in supportedGreen_Red
        /// comes from GREEN_BLUE, so the split channel written here is GREEN_BLUE, with GREEN as
        /// the fallback that also updates the green-red row.
        /// </summary>
        private void slider_Gain_GreenBlue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;

            // Api supports full gain Green or partial GreenRed/GreenBlue
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN_BLUE, 0,
                out bool supportedGreen_Red, out GainRegInfo dummy);
            m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN, 0,
                out bool supportedGreen, out GainRegInfo dummy2);

            if (supportedGreen_Red)
            {
                m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN_BLUE, (int)slider_Gain_GreenBlue.Value);
                textBox_SliderGainReg_GreenBlue.Text = ((int)slider_Gain_GreenBlue.Value).ToString();
                m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN_BLUE, out double gainRealValueRed);
                textBox_SliderGain_GreenBlue.Text = gainRealValueRed.ToString();
            }
            else if (supportedGreen)
            {
                m_cameraWindow.m_vfuCameraObject.GainSet(VFU.Gain.GREEN, (int)slider_Gain_GreenBlue.Value);
                textBox_SliderGainReg_GreenBlue.Text = ((int)slider_Gain_GreenBlue.Value).ToString();
                m_cameraWindow.m_vfuCameraObject.GainGet(VFU.Gain.GREEN, out double gainRealValueRed);
                textBox_SliderGain_GreenBlue.Text = gainRealValueRed.ToString();

                // Guarded for the same reason as in the green-red handler: the copied value must
                // not trigger a second GREEN write.
                INIT_NoEvents = true;
                //update green red - avoid triggers
                slider_Gain_GreenRed.Value = slider_Gain_GreenBlue.Value;
                textBox_SliderGainReg_GreenRed.Text = ((int)slider_Gain_GreenBlue.Value).ToString();
                textBox_SliderGain_GreenRed.Text = gainRealValueRed.ToString();
                INIT_NoEvents = false;
            }
            else
            {
                throw new NotImplementedException("slider_Gain_GreenRed_ValueChanged error. Green/GreenRed gain is not supported.");
            }
        }

        /// <summary>
        /// When an expander collapses, resetting SizeToContent lets the window shrink to its
        /// remaining content. This is skipped while the constructor runs.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;

            SizeToContent = SizeToContent.WidthAndHeight;
        }

        /// <summary>
        /// Each time an ROI text box becomes visible, the ROI is read again, so the fields show the
        /// camera's current rectangle rather than older text.
        /// </summary>
        private void textBoxAbRoi_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                ReadAndUpdateAutoBrightnessRoi();
            }
        }

        /// <summary>
        /// The first call, with an empty rectangle, is used only for its success flag. Only when
        /// that succeeds is the real ROI read and written to the four boxes; otherwise the boxes
        /// keep their text.
        /// </summary>
        private void ReadAndUpdateAutoBrightnessRoi()
        {
            System.Drawing.Rectangle newRoi = new System.Drawing.Rectangle();
            m_cameraWindow.m_vfuCameraObject.AutoBrightnessRoiGet(newRoi,
                out bool setOk,
                out AutoBrightnessRoiInfo roiInfo);
            if (setOk)
            {
                m_cameraWindow.m_vfuCameraObject.AutoBrightnessRoiGet(out newRoi);
                textBoxAbRoiXstart.Text = newRoi.X.ToString();
                textBoxAbRoiYstart.Text = newRoi.Y.ToString();
                textBoxAbRoiWidth.Text = newRoi.Width.ToString();
                textBoxAbRoiHeight.Text = newRoi.Height.ToString();
            }
        }

        /// <summary>
        /// Unless the owner has set m_CloseCameraWindows, closing is cancelled and the window is
        /// only hidden, so the same instance and its control state can be shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (m_cameraWindow.m_CloseCameraWindows == false)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }
    }
}
