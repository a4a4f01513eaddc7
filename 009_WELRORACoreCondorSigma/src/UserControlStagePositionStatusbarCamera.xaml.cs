/*
 * Shows one stage position together with its camera and offers actions for it: moving there,
 * opening or restoring the camera window, opening a fiducial recognition trainer, choosing the
 * default picture position, making it the current position, and applying the reverse
 * camera-to-tool offset. The core, a user rights evaluator and a control finder arrive as
 * dependency properties, while the stage position itself comes from the data context. Machine
 * moves run on long-running background tasks through the core's action wrapper, so the UI thread
 * stays free while the stage travels. Each handler logs the operator action first and routes any
 * exception to the shared handler.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BridgeInterfaces;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlStagePositionStatusbarCamera.xaml
    /// </summary>
    public partial class UserControlStagePositionStatusbarCamera : UserControl
    {

        #region Fields (3) 

        /// <summary>
        /// All three properties default to null and must be set or bound by the hosting markup
        /// before the handlers are used.
        /// </summary>
        public static readonly DependencyProperty CoreCondorSigmaProperty =
           DependencyProperty.Register("CoreCondorSigma", typeof(CoreCondorSigma), typeof(UserControlStagePositionStatusbarCamera), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Bindings resolve the registered name, which matches the CLR property below rather than
        /// this field's spelling.
        /// </summary>
        public static readonly DependencyProperty AutorizableUserControlFinderProperty = 
            DependencyProperty.Register("AuthorizableUserControlFinder", typeof(IAuthorizableUserControlFinder), typeof(UserControlStagePositionStatusbarCamera), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
            DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlStagePositionStatusbarCamera), new FrameworkPropertyMetadata(null));

        #endregion Fields 

        #region Constructors (1) 

        public UserControlStagePositionStatusbarCamera()
        {
            InitializeComponent();
            // Context menus open in their own visual tree, so they get this control's name scope
            // to make named elements and element-name bindings inside them resolve.
            var cms = new[] { contextMenuPositioning, contextMenuOpenCameraWindow };
            foreach (var cm in cms)
            {
                NameScope.SetNameScope(cm, NameScope.GetNameScope(this));
            }
        }

        #endregion Constructors 

        #region Properties (3) 

        public CoreCondorSigma CoreCondorSigma
        {
            get { return (CoreCondorSigma)GetValue(CoreCondorSigmaProperty); }
            set { SetValue(CoreCondorSigmaProperty, value); }
        }

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
            set { SetValue(UserRightsEvaluatorProperty, value); }
        }
        public IAuthorizableUserControlFinder AuthorizableUserControlFinder
        {
            get { return (IAuthorizableUserControlFinder)GetValue(AutorizableUserControlFinderProperty); }
            set { SetValue(AutorizableUserControlFinderProperty, value); }
        }

        #endregion Properties 

        #region Methods (6) 

        // Private Methods (6) 

        private async void btnToPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnToPosition_Click");
            // Dependency properties can only be read on the UI thread, so the core is copied into
            // a local before the background task captures it.
            var csigma = CoreCondorSigma;
            try
            {
                var stagePositionWithCamera = DataContext as MachineSpecificStagePositionWithCamera;
                // This handler does not null-check the data context, so a missing stage position
                // throws here and lands in the catch below.
                var sp = stagePositionWithCamera.StagePosition;
                // LongRunning asks for a dedicated thread instead of a pool thread, because the
                // wrapped move can block for as long as the stage travels.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, string.Format("Move to stage position = {0}", sp), "btnToPosition_Click");
                    csigma.PerformAction(() =>
                        {
                            csigma.ToStagePosition(sp);
                        },
                    CancellationToken.None);
                },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                // Because the await does not capture the context, an exception from the move can
                // reach this handler on a background thread.
                Utils.HandleException(exc, false);
            }
        }

        private void btnOpenCameraWindow_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnOpenCameraWindow_Click");
            try
            {
                var stagePositionWithCamera = DataContext as MachineSpecificStagePositionWithCamera;
                if (stagePositionWithCamera == null)
                {
                    return;
                }
                var camera = stagePositionWithCamera.Camera;
                if (camera == null)
                {
                    return;
                }
                // When a window for this camera's serial number is already open, it is restored
                // and no second window is created.
                if (FiducialRecognitionImpl.WindowCameraControl.RestorePossiblyOpenWindow(camera.GetSerialNumber()))
                {
                    return;
                }
                // Setting Owner ties the camera window to the window hosting this control, so it
                // stays in front of it and minimizes with it.
                var wcamera = new FiducialRecognitionImpl.WindowCameraControl(camera, CoreCondorSigma, stagePositionWithCamera, AuthorizableUserControlFinder,
                        UserRightsEvaluator)
                    {
                        Owner = Window.GetWindow(this)
                    };

                wcamera.Show();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void menuShowFiducialRecognitionTrainer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuShowFiducialRecognitionTrainer_Click");
            try
            {
                var stageposKVP = DataContext as MachineSpecificStagePositionWithCamera;
                if (stageposKVP == null)
                {
                    return;
                }
                var camera = stageposKVP.Camera;
                if (camera == null)
                {
                    return;
                }
                var csigma = CoreCondorSigma;
                // Setting the stage position runs off the UI thread, and this await resumes on the
                // UI thread because it keeps the default context, which the window creation below
                // needs.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(null, "menuShowFiducialRecognitionTrainer_Click");
                    csigma.SetStagePosition(stageposKVP.StagePosition);
                });
                // First() throws if the core exposes no fiducial recognition API; the catch
                // reports that case.
                var frapis = CoreCondorSigma.FiducialRecognitionApis;
                UIElement ui = CoreCondorSigma.GetUserControlCameraAndFiducialRecognitionParameters(UserRightsEvaluator, frapis.First(), camera,
                    null, true, true, false, true);
                // When the core supplies no control, the handler ends without opening a window.
                if (ui == null)
                {
                    return;
                }
                var w = Utils.GetSimpleWindowClose("Fiducial recognition trainer", ui, Window.GetWindow(this));
                w.Show();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void rbSetDefaultCameraForTakingPictures_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "rbSetDefaultCameraForTakingPictures_Click");
            try
            {
                var stageposKVP = DataContext as MachineSpecificStagePositionWithCamera;
                // Runs synchronously on the UI thread; like the move handler, it relies on the
                // data context being a stage position with camera.
                CoreCondorSigma.SetStagePositionForPicturesAfterMeasurement(stageposKVP.StagePosition);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void menuMakeThisStagePositionTheCurrentStagePosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuMakeThisStagePositionTheCurrentStagePosition_Click");
            try
            {
                var stageposKVP = DataContext as MachineSpecificStagePositionWithCamera;
                // Calls the same core method as the trainer handler, but here on the UI thread and
                // without any camera check.
                CoreCondorSigma.SetStagePosition(stageposKVP.StagePosition);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void menuApplyReverseOffset_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuApplyReverseOffset_Click");
            var csigma = CoreCondorSigma;
            try
            {
                // Same background pattern as the move handler, with the core copied beforehand for
                // the same thread-affinity reason.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "MoveFromCameraToRelativeToolPosition", "menuApplyReverseOffset_Click");
                    csigma.PerformAction(() =>
                    {
                        csigma.MoveFromCameraToRelativeToolPosition(true);
                    },
                    CancellationToken.None);
                },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (NoCameraAssignedException nc)
            {
                Utils.HandleExpectedException(nc, false, false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        #endregion Methods 


    }
}
