/*
 * Compact exposure panel for one camera: it binds to the camera wrapper, refreshes integration
 * time limits, holds the simplified format list and hosts one unlabeled gain fader for the first
 * entry of the camera's gain list. Integration time and auto brightness changes are pushed to the
 * camera by the handlers below, with exceptions passed to Utils.HandleException.
 */
using System;
using System.Collections.Generic;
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
    /// Interaction logic for UserControlExposureSettingsLight.xaml
    /// </summary>
    public partial class UserControlExposureSettingsLight : UserControl
    {
        private CameraApiImplWithvEye camera;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( [CallerMemberName] string name = "" )
        {
            // Raises the change for the calling property; with no subscribers nothing happens.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public UserControlExposureSettingsLight( )
        {
            this.InitializeComponent();
        }

        public UserControlExposureSettingsLight( CameraApiImplWithvEye camera ) :
            this()
        {
            this.camera = camera;
            this.DataContext = camera;

            // check for supported gain controls
            MyGainInfo gainInfo = null;

            // A null or empty gain list is not an error here; the placeholder just gets no fader.
            // The first entry is used without checking Supported.
            if ((this.camera.MyGainInfos != null) && (this.camera.MyGainInfos.Count > 0))
            {
                gainInfo = this.camera.MyGainInfos[0];
            }

            this.camera.UpdateIntegrationTimeLimits();

            this.SimplifiedImageFormats = this.camera.GetSimplifiedImageFormats();

            if (gainInfo != null)
            {
                UserControlGainFader gainFader = new UserControlGainFader(camera, gainInfo, false);

                this.placeHolderGainFader.Content = gainFader;
            }
        }

        // one per combo
        private List<SimplifiedImageFormats> _simplifiedImageFormats;
        public List<SimplifiedImageFormats> SimplifiedImageFormats
        {
            get
            {
                return this._simplifiedImageFormats;
            }

            set
            {
                // Reference comparison: reassigning the same list raises nothing.
                if (this._simplifiedImageFormats != value)
                {
                    this._simplifiedImageFormats = value;

                    this.OnPropertyChanged();
                }
            }
        }

        private void SliderIntegrationTime_SourceUpdated( object sender, System.Windows.Data.DataTransferEventArgs e )
        {
            Utils45.OperatorLogSend(this, "SliderIntegrationTime_SourceUpdated");

            try
            {
                // The binding has already written IntegrationRegValue when this runs.
                this.camera.SetIntegrationTime(this.camera.IntegrationRegValue);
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

                this.camera.EnableAutoBrightness(myCheckbox.IsChecked == true);

                // Only an explicit uncheck reads device values back; an indeterminate state
                // disables auto brightness without a read-back.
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

    }
}
