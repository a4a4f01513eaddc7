/*
 * A WPF panel for editing one camera: the camera becomes the DataContext, and exposure and
 * camera-specific sub-controls that share the same camera object fill two placeholders. Two flags
 * pick an older firmware build number to save parameters for; if neither is set, the assembly's
 * own build number is used. Saving to flash and restoring from a backup file run on a worker
 * thread, and their exceptions are reported through Utils.HandleException. Camera and
 * UserRightsEvaluator can only be set in the constructor and notify only when a different
 * reference is assigned.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;
using WELRORA.CommonVisiosens;
using System.Reflection;

using WELRORA.SigmaInterfaces;
using System.Runtime.CompilerServices;

namespace WELRORA.vEye_v1_1
{
    using UtilsManaged;
    using UtilsManaged45;
    using Microsoft.Win32;
    using CommonVisiosens;
    using WELRORA.CommonVisiosens;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Interaction logic for UserControlCameraParameters.xaml
    /// </summary>
    public partial class UserControlCameraParameters : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The selected camera.
        /// </summary>
        private CameraApiImplWithvEye _camera;
        public CameraApiImplWithvEye Camera
        {
            get
            {
                return _camera;
            }
            private set
            {
                if (!object.ReferenceEquals(_camera, value))
                {
                    _camera = value;

                    OnPropertyChanged(nameof(Camera));
                }
            }
        }

        #region SaveAsBuild_5261_or_6011_convenience_interface_for_cameras_with_old_firmware

        /// <summary>
        /// _saveAsBuild5261 and _saveAsBuild6011 are mutually exclusive: setting either one to true
        /// clears the other, while setting one to false leaves the other as it is.
        /// </summary>
        private bool _saveAsBuild5261;
        public bool SaveAsBuild5261
        {
            get
            {
                return _saveAsBuild5261;
            }
            set
            {
                if (_saveAsBuild5261 != value)
                {
                    _saveAsBuild5261 = value;
                    // Without an argument, CallerMemberName supplies "SaveAsBuild5261" as the
                    // property name.
                    OnPropertyChanged();
                    if (_saveAsBuild5261)
                    {
                        // The recursion stops after one step: if 6011 was true, it is set to false
                        // here, and its setter, seeing false, does not touch 5261 again.
                        SaveAsBuild6011 = false;
                    }
                }
            }
        }

        private bool _saveAsBuild6011;
        public bool SaveAsBuild6011
        {
            get
            {
                return _saveAsBuild6011;
            }
            set
            {
                if (_saveAsBuild6011 != value)
                {
                    _saveAsBuild6011 = value;
                    OnPropertyChanged();
                    if (_saveAsBuild6011)
                    {
                        SaveAsBuild5261 = false;
                    }
                }
            }
        }

        #endregion

        private IUserRightsEvaluator _userRightsEvaluator;
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return _userRightsEvaluator;
            }
            private set
            {
                if (!object.ReferenceEquals(_userRightsEvaluator, value))
                {
                    _userRightsEvaluator = value;

                    OnPropertyChanged(nameof(UserRightsEvaluator));
                }
            }
        }
        public UserControlCameraParameters()
        {
            InitializeComponent();
        }

        public UserControlCameraParameters(CameraApiImplWithvEye camera, IUserRightsEvaluator userRightsEvaluator) : this()
        {
            Camera = camera;
            UserRightsEvaluator = userRightsEvaluator;
            // Bindings in the XAML therefore resolve against the camera, not against this control,
            // unless they name another source.
            this.DataContext = Camera;

            placeHolderExposureParameters.Content = new UserControlExposureParameters(Camera);
            // The camera-specific control receives the constructor argument directly, which is the
            // same evaluator just stored in UserRightsEvaluator.
            placeHoldercameraSpecificParameters.Content = new UserControlVEye(Camera, userRightsEvaluator);
        }

        /// <summary>
        /// Notify on property change.
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Event handlers

        private async void btnCameraParametersToFlash_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCameraParametersToFlash_Click");
            try
            {
                // 5261 takes precedence over 6011; if neither is set, the Build part of this
                // assembly's version is used, e.g. version 1.1.7000.0 gives 7000.
                var buildToSaveFor = 0;
                
                // Simple saving.
                if (SaveAsBuild5261)
                {
                    buildToSaveFor = 5261;
                }
                else if (SaveAsBuild6011)
                {
                    buildToSaveFor = 6011;
                }
                else
                {
                    // The build number of this assembly is used.
                    buildToSaveFor = Assembly.GetAssembly(this.GetType()).GetName().Version.Build;
                }
                
                // buildToSaveFor is fixed before the worker starts, so the flags are read on the
                // UI thread and changing them later has no effect on this save.
                await Task.Run (() => {
                    Utils45.LogStartBackgroundTask("Save camera parameters to flash", "btnCameraParametersToFlash_Click");
                    
                    Camera.SaveCameraParametersToFlash(buildToSaveFor);
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnRestoreCameraParametersFromBackupFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnRestoreCameraParametersFromBackupFile_Click");
            try
            {
                // For serial 1234 the first filter matches Visiosens_1234_*.txt; the second entry
                // lets any file be chosen, and browsing starts in AutomaticBackups under
                // Utils.BaseDir.
                var dlg = new OpenFileDialog()
                {
                    // Filter files by extension
                    Filter = "Camera backup (Visiosens_" + Camera.SerialNumber + ")*.txt)|Visiosens_" + Camera.SerialNumber + "_*.txt" + "|" + "All files (*.*)|*.*",
                    InitialDirectory = System.IO.Path.Combine(Utils.BaseDir, "AutomaticBackups"),
                };

                // Show open file dialog box
                var result = dlg.ShowDialog();

                // ShowDialog returns a nullable bool; only true, a confirmed choice, goes on, so
                // false or null cancels without restoring.
                if (result == true)
                {

                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask(null, "btnRestoreCameraParametersFromBackupFile_Click");

                        // The lambda captures the dialog and reads the chosen path on the worker
                        // thread, after the dialog has already closed.
                        Camera.RestoreFromFile(dlg.FileName);
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialog or from the awaited restore land here and are
                // reported without being rethrown.
                Utils.HandleException(ex, false);
            }
        }

        #endregion
    }
}
