/*
 * Builds the full exposure panel for one camera, bound to the camera wrapper as data context, with
 * one gain fader per supported gain channel plus integration time, framerate, target brightness,
 * auto brightness, image format and subsampling handlers. Construction throws a catastrophic
 * VEyeCameraException when the camera's gain list is null. Each SourceUpdated handler runs after
 * its binding has written the new value into the wrapper, then asks the wrapper to apply it.
 * Exceptions from these calls go to Utils.HandleException. The simplified format list is exposed
 * as a property that raises PropertyChanged when a different list is assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using VFU;
using WELRORA.CommonVisiosens;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.vEye_v1_1
{
    /// <summary>
    /// Interaction logic for UserControlExposureParameters.xaml
    /// </summary>
    public partial class UserControlExposureParameters : UserControl, INotifyPropertyChanged
    {
        private CameraApiImplWithvEye camera;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        protected void OnPropertyChanged( [CallerMemberName] string name = "" )
        {
            // Copying the handler first keeps a subscriber removed on another thread between the
            // check and the call from causing a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        public UserControlExposureParameters( )
        {
            this.InitializeComponent();
        }

        public UserControlExposureParameters( CameraApiImplWithvEye camera ) :
            this()
        {
            this.camera = camera;
            this.DataContext = camera;

            // make sure this panel is clean for initialization
            this.placeHolderGainFaders.Children.Clear();

            // A null gain list is treated as an uninitialized camera: the control is not built,
            // and the exception carries the serial number and Catastrophic severity.
            if (camera.MyGainInfos == null)
            {
                VEyeCameraException X = new VEyeCameraException(string.Format("Camera with S/N '{0}' has not been initialized", camera.SerialNumber), ApplicationErrors.CameraNoSerialNumber);

                X.ErrorSeverity = ErrorSeverity.Catastrophic;

                throw X;
            }

            foreach (MyGainInfo myGainInfo in camera.MyGainInfos)
            {
                // Unsupported channels get no fader; faders on this panel show their labels.
                if (myGainInfo.Supported)
                {
                    UserControlGainFader myControl = new UserControlGainFader(camera, myGainInfo, true);

                    this.placeHolderGainFaders.Children.Add(myControl);
                }
            }

            // Integration time limits are refreshed before the format list is read.
            camera.UpdateIntegrationTimeLimits();

            this.SimplifiedImageFormats = this.camera.GetSimplifiedImageFormats();
        }

        // one per combo
        private List<SimplifiedImageFormats> _simplifiedImageFormats;
        /// <summary>
        /// The setter compares references, so assigning the same list instance again raises no
        /// notification.
        /// </summary>
        public List<SimplifiedImageFormats> SimplifiedImageFormats
        {
            get
            {
                return this._simplifiedImageFormats;
            }

            set
            {
                if (this._simplifiedImageFormats != value)
                {
                    this._simplifiedImageFormats = value;

                    this.OnPropertyChanged();
                }
            }
        }

        private void cbAutoBrightness_Click( object sender, RoutedEventArgs e )
        {
            Utils45.OperatorLogSend(this, "cbAutoBrightness_Click");

            try
            {
                CheckBox myCheckbox = sender as CheckBox;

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

        private void SliderTargetBrightness_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
        }

        private void SliderIntegrationTime_ValueChanged( object sender, RoutedEventArgs e )
        {
        }

        /// <summary>
        /// The binding has already stored ImageChoiceIndex; limits are refreshed before that index
        /// is applied.
        /// </summary>
        private void cbImageChoice_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
        {
            Utils45.OperatorLogSend(this, "cbImageChoice_SourceUpdated");

            try
            {
                this.camera.UpdateIntegrationTimeLimits();

                // applies the fmt mode chosen, taking into account subsampling if required
                this.camera.ApplyImageFormat(this.camera.ImageChoiceIndex);
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }
        }

        /// <summary>
        /// Same steps as the other image choice handler: refresh limits, then apply the stored
        /// ImageChoiceIndex.
        /// </summary>
        private void cbSimplifiedImageChoice_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
        {
            Utils45.OperatorLogSend(this, "cbSimplifiedImageChoice_SourceUpdated");

            try
            {
                this.camera.UpdateIntegrationTimeLimits();

                // applies the fmt mode chosen, taking into account subsampling if required
                this.camera.ApplyImageFormat(this.camera.ImageChoiceIndex);
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }
        }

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

        private void SliderFramerate_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
        }

        /// <summary>
        /// The value sent is read from the wrapper's IntegrationTime after the binding has written
        /// to it.
        /// </summary>
        private void SliderFramerate_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
        {
            Utils45.OperatorLogSend(this, "SliderFramerate_SourceUpdated");

            try
            {
                // IntegrationTime is scaled by one million, so 0.005 becomes 5000. The other
                // slider passes IntegrationRegValue to the register-value overload.
                this.camera.SetIntegrationTime(this.camera.IntegrationTime * 1e06);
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
                // The new target reaches the camera only while auto brightness is enabled;
                // otherwise it stays in the wrapper.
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

        /// <summary>
        /// Only logs; the format itself is applied by the SourceUpdated handler after the binding
        /// has stored the selection.
        /// </summary>
        private void cbSubsamplingMode_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            Utils45.OperatorLogSend(this, "cbSubsamplingMode_SelectionChanged");
        }

        /// <summary>
        /// Reapplies the stored ImageChoiceIndex without refreshing integration time limits, unlike
        /// the image choice handlers.
        /// </summary>
        private void cbSubsamplingMode_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
        {
            Utils45.OperatorLogSend(this, "cbSubsamplingMode_SourceUpdated");

            try
            {
                this.camera.ApplyImageFormat(this.camera.ImageChoiceIndex);
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }
        }

    }
}
