/*
 * A WPF control that exposes a camera container and the camera chosen from it, with buttons to
 * initialize every camera, show the selected camera's preview and open its parameter window.
 * CameraContainer and SelectedCamera raise PropertyChanged only when a different reference is
 * assigned, not when equal objects are swapped. The constructor that takes a container also builds
 * the rights evaluator that is later passed to each parameter window; the parameterless one leaves
 * both null. Every handler writes an operator log entry first and hands exceptions to
 * Utils.HandleException rather than letting them escape.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

using System.Management;
using VFU;
using WELRORA.vEye_v1_1;

using WELRORA.CommonVisiosens;
using WELRORA.SigmaInterfaces;

namespace WELRORA.vEye_v1_1
{
    using System.Runtime.CompilerServices;
    using WELRORA.UtilsManaged45;
    using WELRORA.Wpf.ControlLibrary;
    using UtilsManaged;

    /// <summary>
    /// Interaction logic for UserControlCameraContainer.xaml
    /// </summary>
    public partial class UserControlCameraContainer : UserControlNotifyPropertyChanged
    {
        // Object, that indicates user's rights.
        private IUserRightsEvaluator userRightsEvaluator;
    
        /// <summary>
        /// Container of all the connected cameras in the system.
        /// </summary>
        private VFUCameraContainer _cameraContainer;
        public VFUCameraContainer CameraContainer
        {
            get
            {
                return _cameraContainer;
            }
            private set
            {
                if (!object.ReferenceEquals(_cameraContainer, value))
                {
                    _cameraContainer = value;
                    OnPropertyChanged(nameof(CameraContainer));
                }
            }
        }
        /// <summary>
        /// Holds the information of which camera is currently selected in the collection of all the connected cameras in the system.
        /// </summary>
        private CameraApiImplWithvEye _selectedCamera;
        public CameraApiImplWithvEye SelectedCamera
        {
            get { return _selectedCamera; }
            set
            {
                if (!object.ReferenceEquals(_selectedCamera, value))
                {
                    _selectedCamera = value;
                    OnPropertyChanged(nameof(SelectedCamera));
                }
            }
        }
        public UserControlCameraContainer()
        {
            InitializeComponent();
        }

        public UserControlCameraContainer(VFUCameraContainer cameraContainer) : this()
        {
            CameraContainer = cameraContainer;
            // The evaluator is built from whatever window hosts this control at the moment of
            // construction.
            userRightsEvaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser(Window.GetWindow(this));
        }

        #region event handlers.

        /// <summary>
        /// As an async void handler it awaits the background task, so the UI thread stays
        /// responsive and exceptions thrown inside Task.Run reach the outer catch.
        /// </summary>
        private async void btnInitializeCameras_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnInitializeCameras_Click");
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask("Initialize cameras", "btnInitializeCameras_Click");

                    // The camera list is read on the worker thread; a null container throws here
                    // and is handled by the outer catch.
                    var cameras = CameraContainer.Cameras;
                    
                    if (cameras != null)
                    {
                        // The foreach casts every element to CameraApiImplWithvEye; an element of
                        // another type throws InvalidCastException, which ends the loop and lands
                        // in the outer catch.
                        foreach (CameraApiImplWithvEye cam in cameras)
                        {
                            // Because each camera has its own try/catch, one camera that fails to
                            // initialize does not stop the others from being initialized.
                            try
                            {
                                // CancellationToken.None means initialization cannot be cancelled
                                // from here.
                                cam.Initialize(System.Threading.CancellationToken.None);
                            }
                            catch (System.Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        }
                    }
                });
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnShowImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnShowImage_Click");
            try
            {
                // With no camera selected, cam is null, and the call below throws into the catch,
                // leaving the preview unchanged.
                CameraApiImplWithvEye cam = this.SelectedCamera;
                // See also http://stackoverflow.com/questions/1863647/dynamically-switching-usercontrols-with-collapsing-and-making-visible for different implementations of switching between controls
                coCameraPreviewInViewBox.Content = cam.GetUIElementCameraPreview(null, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnShowControls_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnShowControls_Click");
            try
            {
                CameraApiImplWithvEye cam = this.SelectedCamera;
                // The window title is "serial - name", its content is the camera's parameter UI
                // limited by the stored rights evaluator, and it is owned by this control's
                // window; Show returns at once, without blocking.
                Window window = Utils.GetSimpleWindowClose(cam.SerialNumber + " - " + cam.Name, cam.GetUIElementCameraParameters(userRightsEvaluator), Window.GetWindow(this));
                window.Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #endregion

    }
}
