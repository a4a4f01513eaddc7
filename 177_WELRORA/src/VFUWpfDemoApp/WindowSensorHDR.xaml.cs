/*
 * A WPF window for viewing and changing a camera's HDR settings: integration time, on/off,
 * auto-adjust, number of knees, knee times, knee voltages and T2/T3 ratios. Every edit follows the
 * same path: a handler writes the new value to the camera, then refresh() reads all HDR values
 * back through getCameraValues() and redraws the sliders, text boxes and enabled states from what
 * the camera reports. The check box and radio button handlers only reach the camera while the
 * window is visible. Closing only hides the window, so it can be shown again, until
 * CloseCameraWindow() has been called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VFU.V024;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// HDR Setting window.
    /// </summary>
    public partial class WindowSensorHDR : Window
    {
        #region private

        /// <summary>
        /// Camera every read and write goes through; it is set in the constructor before
        /// InitializeComponent, so the XAML-wired handlers never see it unassigned.
        /// </summary>
        VFU.V024.V024Cam m_vfuCam;
        bool m_HDR; //HDR:Enable
        bool m_HDR_AutoAdjust; //False:Manual Mode, True:Auto Adjust
        /// <summary>
        /// True means two knees, false means one; getCameraValues maps the camera's 0 to true and 1
        /// to false.
        /// </summary>
        bool m_numberKneesis2; //False:1Knee True:2Knee
        short m_kneeRatioT2;
        short m_kneeRatioT3;
        short m_voltage1;
        short m_voltage2;
        short m_voltage3;
        short m_voltage4;
        short m_shutterWidth1;
        short m_shutterWidth2;
        /// <summary>
        /// Last integration time read in refresh(); it is assigned here but not read anywhere in
        /// this class.
        /// </summary>
        Int32 m_tint;

        /// <summary>
        /// Decides whether Window_Closing really closes the window or only hides it; set through
        /// CloseCameraWindow().
        /// </summary>
        bool m_CloseCameraWindows = false;

        #endregion

        /// <summary>
        /// HDR window constructor.
        /// </summary>
        /// <param name="vfuCam"></param>
        public WindowSensorHDR(VFU.V024.V024Cam vfuCam)
        {
            m_vfuCam = vfuCam;
            InitializeComponent();
        }
        /// <summary>
        /// Copies the camera's HDR state into the fields; refresh() calls it first so the controls
        /// show what the camera holds, not what was last sent.
        /// </summary>
        private void getCameraValues()
        {
            // Get values.
            bool tempBool;
            m_vfuCam.HDR_AutoAdjust_Status(out tempBool);
            m_HDR_AutoAdjust = tempBool;

            m_vfuCam.HDR_OnOff_Status(out tempBool);
            m_HDR = tempBool;

            short tempShort;
            tempShort = m_vfuCam.HDR_NumberOfKnees_Status();
            // A knee count other than 0 or 1 leaves m_numberKneesis2 at its previous value.
            if (tempShort == 0) m_numberKneesis2 = true; else if (tempShort == 1) m_numberKneesis2 = false;

            // Needs at least 2 knee times, 4 voltages and 2 ratios in these arrays; shorter arrays
            // throw IndexOutOfRangeException.
            short[] shutterWidthArray = m_vfuCam.HDR_KneeTimes_RegValues_Status();
            m_shutterWidth1 = shutterWidthArray[0];
            m_shutterWidth2 = shutterWidthArray[1];

            short[] voltageArray = m_vfuCam.HDR_KneeVoltages_RegValues_Status();
            m_voltage1 = voltageArray[0];
            m_voltage2 = voltageArray[1];
            m_voltage3 = voltageArray[2];
            m_voltage4 = voltageArray[3];

            short[] kneeRatios = m_vfuCam.HDR_KneeRatioTimes_Status();
            m_kneeRatioT2 = kneeRatios[0];
            m_kneeRatioT3 = kneeRatios[1];

        }
        /// <summary>
        /// Re-reads the camera and redraws the window; every setter handler calls it last, so the
        /// UI always ends on the camera's read-back values.
        /// </summary>
        private void refresh()
        {
            getCameraValues();
            if (m_HDR == true)
            {
                //set control enable status, value.
                EnableAllUserControl();
                Int32 tempTint;
                m_vfuCam.IntegrationTimeGet(out tempTint);
                // Integration time above 480 is pushed down to 480 on both the slider and the
                // camera, e.g. a read of 600 leaves the slider and camera at 480.
                if (tempTint > 480)
                {
                    slider_TintReg.Value = 480;
                    m_vfuCam.IntegrationTimeSet(480);
                }
                else slider_TintReg.Value = tempTint;
                textBox_TintReg.Text = "" + tempTint;
                m_tint = tempTint;
                // Auto-adjust locks T1 and T2 and opens the T2/T1 and T3/T2 ratios; manual mode
                // does the reverse. V3 is usable only with two knees in either mode.
                if (m_HDR_AutoAdjust == true)
                {
                    //AutoAdjust=True
                    //T1,T2 disable. T2/T1 ratio, T3/T2 ratio enable
                    slider_HDRShutterWidth1.IsEnabled = false;
                    slider_HDRShutterWidth2.IsEnabled = false;
                    slider_HDRT2Ratio.IsEnabled = true;
                    slider_HDRT3Ratio.IsEnabled = true;

                    if (m_numberKneesis2 == true)
                    {
                        //Two knees
                        slider_HDRV3.IsEnabled = true;
                    }
                    else
                    {
                        //One knee
                        slider_HDRV3.IsEnabled = false;
                    }
                }
                else
                {
                    //T2/T1 ratio, T3/T2 ratio disable
                    slider_HDRT2Ratio.IsEnabled = false;
                    slider_HDRT3Ratio.IsEnabled = false;

                    // In manual mode, V3 is disabled for one knee and enabled for two knees.
                    if (m_numberKneesis2 == true)
                    {
                        //Two knees
                        slider_HDRShutterWidth1.IsEnabled = true;
                        slider_HDRShutterWidth2.IsEnabled = true;
                        slider_HDRV3.IsEnabled = true;
                    }
                    else
                    {
                        //One knee
                        slider_HDRShutterWidth1.IsEnabled = true;
                        slider_HDRShutterWidth2.IsEnabled = false;
                        slider_HDRV3.IsEnabled = false;
                    }
                }
                //Get and set values to sliders and textboxes
                slider_HDRV1.Value = m_voltage1;
                textBox_HDRV1.Text = "" + m_voltage1;
                slider_HDRV2.Value = m_voltage2;
                textBox_HDRV2.Text = "" + m_voltage2;
                slider_HDRV3.Value = m_voltage3;
                textBox_HDRV3.Text = "" + m_voltage3;
                slider_HDRV4.Value = m_voltage4;
                textBox_HDRV4.Text = "" + m_voltage4;
                slider_HDRShutterWidth1.Value = m_shutterWidth1;
                textBox_HDRShutterWidth1.Text = "" + m_shutterWidth1;
                slider_HDRShutterWidth2.Value = m_shutterWidth2;
                textBox_HDRShutterWidth2.Text = "" + m_shutterWidth2;
                slider_HDRT2Ratio.Value = m_kneeRatioT2;
                textBox_HDRT2Ratio.Text = "" + m_kneeRatioT2;
                slider_HDRT3Ratio.Value = m_kneeRatioT3;
                textBox_HDRT3Ratio.Text = "" + m_kneeRatioT3;
            }
            else
            {
                //Disable all controls
                DisableAllUserControl();
            }
        }
        /// <summary>
        /// Locks the group boxes when HDR is off; it does not touch button_Refresh.
        /// </summary>
        private void DisableAllUserControl()
        {
            groupBox_IntegrationTime.IsEnabled = false;
            groupBox_Knees.IsEnabled = false;
            groupBox_T2T3Ratio.IsEnabled = false;
            groupBox_Time1.IsEnabled = false;
            groupBox_Time2.IsEnabled = false;
            groupBox_Voltage34.IsEnabled = false;

        }
        /// <summary>
        /// Also turns on button_Refresh, which DisableAllUserControl leaves unchanged.
        /// </summary>
        private void EnableAllUserControl()
        {
            groupBox_IntegrationTime.IsEnabled = true;
            groupBox_Knees.IsEnabled = true;
            groupBox_T2T3Ratio.IsEnabled = true;
            groupBox_Time1.IsEnabled = true;
            groupBox_Time2.IsEnabled = true;
            groupBox_Voltage34.IsEnabled = true;
            button_Refresh.IsEnabled = true;
        }

        /// <summary>
        /// The IsVisible check keeps check-state changes made while the window is hidden from being
        /// sent to the camera.
        /// </summary>
        private void checkBox_HDREnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                m_vfuCam.HDR_OnOff(true);
                refresh();
                // Opens the mode controls after HDR is switched on; turning HDR off does not lock
                // them again here.
                checkBox_AutoAdjust.IsEnabled = true;
                radioButton_OneKnee.IsEnabled = true;
                radioButton_TwoKnees.IsEnabled = true;
            }
        }

        private void checkBox_HDREnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                m_vfuCam.HDR_OnOff(false);
                refresh();
            }
        }

        private void button_Refresh_Click(object sender, RoutedEventArgs e)
        {
            refresh();
        }

        private void checkBox_AutoAdjust_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                m_vfuCam.HDR_AutoAdjust_Set(true);
                refresh();
            }
        }

        private void checkBox_AutoAdjust_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                m_vfuCam.HDR_AutoAdjust_Set(false);
                refresh();
            }
        }

        private void radioButton_OneKnee_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                // false selects one knee and true selects two, matching m_numberKneesis2.
                m_vfuCam.HDR_NumberOfKnees_Set(false);
                refresh();
            }
        }

        private void radioButton_TwoKnees_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                m_vfuCam.HDR_NumberOfKnees_Set(true);
                refresh();
            }
        }

        /// <summary>
        /// Only handler wrapped in try/catch; a camera error is shown in a message box instead of
        /// being thrown.
        /// </summary>
        private void button_HDRStatusGet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool tempBool;
                m_vfuCam.HDR_OnOff_Status(out tempBool);
                textBox_HDRStatusGet.Text = "" + tempBool;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Fires when the mouse button is released, so the camera is written once per drag, not on
        /// every slider step. The cast truncates, e.g. 123.7 becomes 123.
        /// </summary>
        private void slider_TintReg_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ushort tempInt;
            tempInt = (ushort)slider_TintReg.Value;
            m_vfuCam.IntegrationTimeSet(tempInt);
            textBox_TintReg.Text = "" + tempInt;
            refresh();
        }
        /// <summary>
        /// With two knees, T1 is kept strictly below T2: T1=50 and T2=40 sends T1=39; if T2 is 0,
        /// T1 would become -1 and is clamped to 0.
        /// </summary>
        private void slider_HDRShutterWidth1_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            short[] shutterWidthArray = new short[2];
            shutterWidthArray[0] = (short)slider_HDRShutterWidth1.Value;
            shutterWidthArray[1] = (short)slider_HDRShutterWidth2.Value;
            if (m_numberKneesis2 == true)
            {
                if (shutterWidthArray[0] >= shutterWidthArray[1])
                    shutterWidthArray[0] = (short)(shutterWidthArray[1] - 1);
                if(shutterWidthArray[0] < 0)
                    shutterWidthArray[0] = 0;
            }
            m_vfuCam.HDR_KneeTimes_RegValues_Set(shutterWidthArray);
            // Reads the knee times back after the write and puts the camera's values, not the
            // requested ones, into the controls.
            short[] returnShutter = m_vfuCam.HDR_KneeTimes_RegValues_Status();
            textBox_HDRShutterWidth1.Text = "" + returnShutter[0];
            textBox_HDRShutterWidth2.Text = "" + returnShutter[1];
            slider_HDRShutterWidth1.Value = returnShutter[0];
            slider_HDRShutterWidth2.Value = returnShutter[1];
            refresh();
        }

        /// <summary>
        /// With two knees, T2 is kept strictly above T1: T1=30 and T2=30 sends T2=31. With one knee
        /// both values are sent unchanged.
        /// </summary>
        private void slider_HDRShutterWidth2_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            short[] shutterWidthArray = new short[2];
            shutterWidthArray[0] = (short)slider_HDRShutterWidth1.Value;
            shutterWidthArray[1] = (short)slider_HDRShutterWidth2.Value;
            if (m_numberKneesis2 == true)
            {
                //2knee
                if (shutterWidthArray[1] <= shutterWidthArray[0])
                    shutterWidthArray[1] = (short)(shutterWidthArray[0] + 1);
            }
            m_vfuCam.HDR_KneeTimes_RegValues_Set(shutterWidthArray);
            short[] returnShutter = m_vfuCam.HDR_KneeTimes_RegValues_Status();
            textBox_HDRShutterWidth1.Text = "" + returnShutter[0];
            textBox_HDRShutterWidth2.Text = "" + returnShutter[1];
            slider_HDRShutterWidth1.Value = returnShutter[0];
            slider_HDRShutterWidth2.Value = returnShutter[1];
            refresh();
        }

        /// <summary>
        /// Each voltage slider sends all four voltages together, since the camera takes them as one
        /// array.
        /// </summary>
        private void slider_HDRV1_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            voltages();
            refresh();
        }

        private void slider_HDRV2_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            voltages();
            refresh();
        }

        private void slider_HDRV3_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            voltages();
            refresh();
        }

        private void slider_HDRV4_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            voltages();
            refresh();
        }
        /// <summary>
        /// Sends V1 to V4 from the sliders in that order and fills the text boxes with the values
        /// sent; the refresh() that follows replaces them with the camera's read-back.
        /// </summary>
        private void voltages()
        {
            short[] voltage = new short[4];
            voltage[0] = (short)slider_HDRV1.Value;
            voltage[1] = (short)slider_HDRV2.Value;
            voltage[2] = (short)slider_HDRV3.Value;
            voltage[3] = (short)slider_HDRV4.Value;
            m_vfuCam.HDR_KneeVoltages_RegValues_Set(voltage);
            textBox_HDRV1.Text = "" + voltage[0];
            textBox_HDRV2.Text = "" + voltage[1];
            textBox_HDRV3.Text = "" + voltage[2];
            textBox_HDRV4.Text = "" + voltage[3];
        }
        private void slider_HDRT2Ratio_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            T2T3RatioUpdate();
            refresh();
        }

        private void slider_HDRT3Ratio_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            T2T3RatioUpdate();
            refresh();
        }
        /// <summary>
        /// Sends the T2 and T3 ratios as one two-element array, T2 first; both ratio sliders use
        /// this.
        /// </summary>
        private void T2T3RatioUpdate()
        {
            short[] ratio = new short[2];
            ratio[0] = (short)slider_HDRT2Ratio.Value;
            ratio[1] = (short)slider_HDRT3Ratio.Value;
            m_vfuCam.HDR_KneeRatioTimes_Set(ratio);
            textBox_HDRT2Ratio.Text = "" + ratio[0];
            textBox_HDRT3Ratio.Text = "" + ratio[1];
        }
        /// <summary>
        /// Cancelling the close and hiding the window keeps this instance and its camera reference
        /// for reuse; only after CloseCameraWindow() does Close really close it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!m_CloseCameraWindows)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Must be called before Close, or Window_Closing will still only hide the window.
        /// </summary>
        public void CloseCameraWindow() { m_CloseCameraWindows = true; }
    }
}
