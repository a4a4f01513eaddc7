/*
 * Edits the camera's white balance: an enable checkbox, plus a slider and a text box for each of
 * the red, green and blue factors. The constructor reads the factor ranges and current values from
 * the camera, then fills the controls while INIT_NoEvents suppresses handlers so that initializing
 * does not write back to the camera. After that, any slider change goes through SetSlider, which
 * sends all three slider values at once and rewrites the text boxes. Pressing Return in a text box
 * moves its slider and so takes the same path. The Calculate button captures an image with white
 * balance switched off, derives new factors from it and pushes them into the sliders.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VFU;
using VFU.ImageProcessing.Tools;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// Interaction logic for WindowWhiteBalance.xaml
    /// </summary>
    public partial class WindowWhiteBalance : Window
    {
        /// <summary>
        /// Parent window providing the camera object, the last stream format and the close flag.
        /// </summary>
        private CameraWindow m_cameraWindow;

        public bool m_doCalculateWhiteBalanceFactors;

        public WindowWhiteBalance(CameraWindow cameraWindow)
        {
            InitializeComponent();
            m_cameraWindow = cameraWindow;

            // A fresh factors object is sent so the camera reports, through wbFactorsInfo, the
            // allowed minimum and maximum for each factor. It also reports doUpdateImage, which is
            // not used here.
            WhiteBalanceFactors wbFactors = new WhiteBalanceFactors();
            VFU.SelfDescribingInformation.WhiteBalanceFactorsInfo wbFactorsInfo;

            // Get saved white balance factors from a camera buffer
            bool doUpdateImage;
            m_cameraWindow.m_vfuCameraObject.WhiteBalanceFactorsSet(wbFactors, out doUpdateImage, out wbFactorsInfo);

            // Reads back the factors the camera now holds. These are the values shown and set on
            // the sliders.
            m_cameraWindow.m_vfuCameraObject.WhiteBalanceFactorsGet(out wbFactors);

            // Ranges are set before the slider values, so WPF does not clamp a camera value into
            // the slider's default range.
            sliderWbFactorRed.Minimum = wbFactorsInfo.RedFactor.MinValue;
            sliderWbFactorRed.Maximum = wbFactorsInfo.RedFactor.MaxValue;
            // Text boxes are filled directly here because the slider handlers are suppressed
            // during setup and would not format them.
            textBoxWbFactorRed.Text = wbFactors.RedFactor.ToString();

            sliderWbFactorGreen.Minimum = wbFactorsInfo.GreenFactor.MinValue;
            sliderWbFactorGreen.Maximum = wbFactorsInfo.GreenFactor.MaxValue;
            textBoxWbFactorGreen.Text = wbFactors.GreenFactor.ToString();

            sliderWbFactorBlue.Minimum = wbFactorsInfo.BlueFactor.MinValue;
            sliderWbFactorBlue.Maximum = wbFactorsInfo.BlueFactor.MaxValue;
            textBoxWbFactorBlue.Text = wbFactors.BlueFactor.ToString();

            // Assigning slider values and IsChecked raises ValueChanged and Checked/Unchecked.
            // With the flag set, those handlers return at once instead of sending values back to
            // the camera.
            INIT_NoEvents = true;
            sliderWbFactorRed.Value = wbFactors.RedFactor;
            sliderWbFactorGreen.Value = wbFactors.GreenFactor;
            sliderWbFactorBlue.Value = wbFactors.BlueFactor;

            // Update the state of white balance checkbox
            bool wbStatus;
            m_cameraWindow.m_vfuCameraObject.WhiteBalanceStatusGet(out wbStatus);
            // The checked handlers are suppressed during setup, so control enabling is applied
            // explicitly to match the camera's status.
            if (wbStatus)
            {
                checkBoxWhiteBalance.IsChecked = true;
                ChangeEnabledSliderStatus(true);
            }
            else
            {
                checkBoxWhiteBalance.IsChecked = false;
                ChangeEnabledSliderStatus(false);
            }
            // From here on, user edits reach the camera.
            INIT_NoEvents = false;
        }

        /// <summary>
        /// Enables or disables every red, green and blue control together, so factors can only be
        /// edited while white balance is on.
        /// </summary>
        private void ChangeEnabledSliderStatus(bool status)
        {
            labelRed.IsEnabled = status;
            labelGreen.IsEnabled = status;
            labelBlue.IsEnabled = status;

            sliderWbFactorRed.IsEnabled = status;
            sliderWbFactorGreen.IsEnabled = status;
            sliderWbFactorBlue.IsEnabled = status;

            textBoxWbFactorRed.IsEnabled = status;
            textBoxWbFactorGreen.IsEnabled = status;
            textBoxWbFactorBlue.IsEnabled = status;
        }

        /// <summary>
        /// Turns white balance on in the camera and unlocks the factor controls. Checked and
        /// Unchecked are split so each writes a fixed state.
        /// </summary>
        private void checkBoxWhiteBalance_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;
            m_cameraWindow.m_vfuCameraObject.WhiteBalanceStatusSet(true);
            ChangeEnabledSliderStatus(true);
        }

        private void checkBoxWhiteBalance_Unchecked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;
            m_cameraWindow.m_vfuCameraObject.WhiteBalanceStatusSet(false);
            ChangeEnabledSliderStatus(false);
        }

        /// <summary>
        /// Any single slider change resends all three factors, because SetSlider reads every
        /// slider.
        /// </summary>
        private void sliderWbFactorRed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;
            SetSlider();
        }

        private void textBoxWbFactorRed_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return applies the typed value. The slider clamps it to its range, and if the value
            // changed, ValueChanged calls SetSlider, which overwrites the text with the 3-decimal
            // form.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                try
                {
                    // double.Parse uses the current culture. On invalid text the message is shown
                    // and the background stays red.
                    sliderWbFactorRed.Value = double.Parse(textBoxWbFactorRed.Text);
                    textBoxWbFactorRed.Background = Brushes.White;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // Any other key marks the box red to show the typed value has not been applied
                // yet.
                textBoxWbFactorRed.Background = Brushes.Red;
            }
        }

        private void sliderWbFactorGreen_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;
            SetSlider();
        }

        private void textBoxWbFactorGreen_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                try
                {
                    sliderWbFactorGreen.Value = double.Parse(textBoxWbFactorGreen.Text);
                    textBoxWbFactorGreen.Background = Brushes.White;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                textBoxWbFactorGreen.Background = Brushes.Red;
            }
        }

        private void sliderWbFactorBlue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (INIT_NoEvents)
                return;
            SetSlider();
        }

        private void textBoxWbFactorBlue_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                try
                {
                    sliderWbFactorBlue.Value = double.Parse(textBoxWbFactorBlue.Text);
                    textBoxWbFactorBlue.Background = Brushes.White;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                textBoxWbFactorBlue.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Builds the factors from the slider positions, not the text boxes, so the sliders are the
        /// single source of what gets sent.
        /// </summary>
        private void SetSlider()
        {
            WhiteBalanceFactors wbFactors = new WhiteBalanceFactors();
            wbFactors.RedFactor = sliderWbFactorRed.Value;
            wbFactors.GreenFactor = sliderWbFactorGreen.Value;
            wbFactors.BlueFactor = sliderWbFactorBlue.Value;

            // Shows three decimals, for example 1.23456 becomes "1.235". The full slider value is
            // still what is sent.
            textBoxWbFactorRed.Text = String.Format("{0:0.000}", sliderWbFactorRed.Value);
            textBoxWbFactorGreen.Text = String.Format("{0:0.000}", sliderWbFactorGreen.Value);
            textBoxWbFactorBlue.Text = String.Format("{0:0.000}", sliderWbFactorBlue.Value);

            // Send white balance factors and apply the balance
            m_cameraWindow.m_vfuCameraObject.WhiteBalanceFactorsSet(wbFactors);
        }

        private void buttonCalculate_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;
            try
            {
                VfImage img;
                VfImageFormat imageFormat;

                // If the stream is running, use the last format. In the other case (doesn't matter if live video is enabled or disabled),
                // acquire a snapshot with a maximum allowed discrete format. Using white balance mechanism, the image is always
                // acquired in the highest possible resolution, in order to ensure the best image quality.
                bool streamRunning;
                // Checks whether the stream is running to choose the capture format, either the
                // last streamed format or VfImageFormatRoiRaw.
                m_cameraWindow.m_vfuCameraObject.IsStreamRunning(out streamRunning);
                if (streamRunning)
                    imageFormat = m_cameraWindow.m_lastStreamFormat;
                else
                    imageFormat = VfImageFormat.VfImageFormatRoiRaw;


                // Saves the current on/off state so it can be restored after the capture.
                bool whiteBalanceState;
                m_cameraWindow.m_vfuCameraObject.WhiteBalanceStatusGet(out whiteBalanceState);
                // White balance is switched off so the captured image is taken without the current
                // factors applied.
                if (whiteBalanceState)
                {
                    m_cameraWindow.m_vfuCameraObject.WhiteBalanceStatusSet(false);
                }

                m_cameraWindow.m_vfuCameraObject.ImageGet(imageFormat, out img);

                // Restores the on/off state the user had before capture.
                m_cameraWindow.m_vfuCameraObject.WhiteBalanceStatusSet(whiteBalanceState);

                // Calculate WB factors current image
                double[] wbFactors = WhiteBalance.CalculateWhiteBalanceRgbFactors(img, true);

                // Update WB factors sliders
                sliderWbFactorRed.Value = wbFactors[0];
                // Each slider assignment raises ValueChanged, so SetSlider runs once per changed
                // slider. The earlier sends combine new and old values until the blue slider is
                // set.
                sliderWbFactorGreen.Value = wbFactors[1];
                sliderWbFactorBlue.Value = wbFactors[2];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "White balance calculation error");
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this is already true during
        /// InitializeComponent and blocks handlers fired while the XAML loads.
        /// </summary>
        private bool INIT_NoEvents = true;

        /// <summary>
        /// Resizes the window to its content after an expander collapses, but only once setup is
        /// done.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }

        /// <summary>
        /// Closing only hides the window until the parent sets m_CloseCameraWindows, so the same
        /// instance and its control state can be shown again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_cameraWindow.m_CloseCameraWindows == false)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

    }
}
