/*
 * Shows one camera's resolution choices as radio buttons, integration time and target brightness
 * sliders, an auto-brightness check box and one gain control, and passes each operator change to
 * the camera wrapper. The wrapper is the data context, so a binding has already written the new
 * value into it before a SourceUpdated handler asks it to push that value to the device. Only the
 * first entry of the camera's gain list is wired, through gridGainInfo. Gain writes are held back
 * until a background task marks the control as loaded, one second after construction. Exceptions
 * go to Utils.HandleException instead of escaping the handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using VFU;
using WELRORA.CommonVisiosens;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.vEye_v1_1
{
    /// <summary>
    /// Interaction logic for UserControlCameraParametersLight.xaml
    /// </summary>
    public partial class UserControlCameraParametersLight
    {
        private CameraApiImplWithvEye camera;
        /// <summary>
        /// Device interface from the wrapper; the gain handler reads and writes gains through it
        /// directly.
        /// </summary>
        private IVFUCam vEye;
        /// <summary>
        /// First gain entry, or null when the list is null or empty; gridGainInfo is bound only
        /// when it is set.
        /// </summary>
        private MyGainInfo myGainInfo;
        /// <summary>
        /// Written on a thread-pool thread and read on the UI thread, hence volatile; while false,
        /// GainValue_Changed does nothing.
        /// </summary>
        private volatile bool uiFullyLoaded;

        /// <summary>
        /// Same list instance that feeds the radio buttons, so IndexOf on a clicked item yields the
        /// index the camera uses.
        /// </summary>
        private List<SimplifiedImageFormats> listImageFormats;

        private UserControlCameraParametersLight( )
        {
            this.InitializeComponent();
        }

        public UserControlCameraParametersLight( CameraApiImplWithvEye camera ) :
            this()
        {
            this.camera = camera;
            this.vEye = camera.camera;
            this.DataContext = camera;

            this.myGainInfo = null;
            if ((this.camera.MyGainInfos != null) && (this.camera.MyGainInfos.Count > 0))
            {
                this.myGainInfo = this.camera.MyGainInfos[0];
            }

            if (this.myGainInfo != null)
            {
                this.gridGainInfo.DataContext = this.myGainInfo;
            }

            this.listImageFormats = this.camera.GetSimplifiedImageFormats();

            this.radioResolutionStack.ItemsSource = this.listImageFormats;

            // Gain events raised within the first second after construction are not sent to the
            // camera.
            Task.Run(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1.0));

                    this.uiFullyLoaded = true;
                }
                catch (Exception X)
                {
                    Utils.HandleException(X, false);
                }
            }
            );

        }

        /// <summary>
        /// The clicked button's DataContext is the format item it was generated for. Limits are
        /// refreshed first, then the item's position in listImageFormats becomes ImageChoiceIndex,
        /// and that index is applied. Another sender type or data item does nothing.
        /// </summary>
        private void rbImageChoice_Click( object sender, RoutedEventArgs e )
        {
            Utils45.OperatorLogSend(this, "rbImageChoice_Click");

            try
            {
                RadioButton rb = sender as RadioButton;

                if (rb != null)
                {
                    SimplifiedImageFormats choice = rb.DataContext as SimplifiedImageFormats;

                    if (choice != null)
                    {
                        this.camera.UpdateIntegrationTimeLimits();

                        this.camera.ImageChoiceIndex = this.listImageFormats.IndexOf(choice);

                        this.camera.ApplyImageFormat(this.camera.ImageChoiceIndex);
                    }
                }
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }

        }

        /// <summary>
        /// IntegrationRegValue already holds the slider's new value when this runs.
        /// </summary>
        private void SliderIntegrationTime_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
        {
            Utils45.OperatorLogSend(this, "SliderIntegrationTime_SourceUpdated");

            try
            {
                this.camera.SetIntegrationTime(this.camera.IntegrationRegValue);
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }
        }

        private void SliderTargetBrightness_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
        {
            Utils45.OperatorLogSend(this, "SliderTargetBrightness_SourceUpdated");

            try
            {
                // With auto brightness off, the new target stays in the wrapper and is not sent.
                if (this.camera.AutoBrightnessEnabled)
                {
                    this.camera.SetTargetBrightness();
                }
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }
        }

        private void cbAutoBrightness_Click( object sender, RoutedEventArgs e )
        {
            Utils45.OperatorLogSend(this, "cbAutoBrightness_Click");

            try
            {
                CheckBox myCheckbox = sender as CheckBox;

                // IsChecked is nullable: true enables auto brightness, false or indeterminate
                // disables it, but only false reads integration time and gains back so the
                // controls show device values.
                this.camera.EnableAutoBrightness(myCheckbox.IsChecked == true);

                if (myCheckbox.IsChecked == false)
                {
                    this.camera.ReadIntegrationTime();
                    this.camera.ReadGains();
                }
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }
        }

        private void SliderGain_DragCompleted( object sender, DragCompletedEventArgs e )
        {
            // Passes null event arguments, which GainValue_Changed does not use.
            GainValue_Changed(sender, null);
        }

        private void GainValue_Changed( object sender, RoutedEventArgs e )
        {
            if (this.uiFullyLoaded)
            {
                try
                {
                    double value;

                    this.vEye.GainGet(this.myGainInfo.Gain, out value);

                    // Exact double comparison: device 2.0 with bound 2.5 writes 2.5, while 2.5
                    // with 2.5 writes nothing.
                    if (value != this.myGainInfo.Value)
                    {
                        this.vEye.GainSet(this.myGainInfo.Gain, this.myGainInfo.Value);

                        // All channels are refreshed through ReadGains; a single channel is read
                        // back so the bound value holds what the device reports.
                        if (this.myGainInfo.Gain == GainChannel.GAIN_CHANNEL_ALL)
                        {
                            this.camera.ReadGains();
                        }
                        else
                        {
                            this.vEye.GainGet(this.myGainInfo.Gain, out value);

                            this.myGainInfo.Value = value;
                        }
                    }
                }
                catch (Exception X)
                {
                    Utils.HandleException(X, false);
                }
            }
        }

    }
}
