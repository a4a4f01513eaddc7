/*
 * Connects the image-processing editor window's buttons, camera tab and closing to a view model
 * that does the camera, stage and saving work. Most handlers log the operator action, await one
 * view model call and pass any exception to Utils.HandleException, so no exception escapes the
 * async void handlers. The awaits use ConfigureAwait(false), so steps that touch the window
 * afterwards, such as setting DialogResult, closing or preparing the editor, are sent back through
 * TaskServices.PerformInvokeDispatcherAction. The Closing handler disposes the view model that all
 * handlers share.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AutomationModel.ViewModels;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for <see cref="ViewTestImageProcessingEditor" />.
    /// </summary>
    public partial class ViewTestImageProcessingEditor : Window
    {
        // variable to recognize selection change in tab satellites
        private int _selection;
        /// <summary>
        /// Set only by the public constructor; the handlers assume it is non-null, so a window
        /// built through the protected constructor alone would fail on the first click.
        /// </summary>
        private readonly ViewModelTestImageProcessingEditor _viewmodel;

        #region Constructor

        /// <summary>
        /// Loads the XAML only; the public constructor chains here so the controls exist before the
        /// DataContext is assigned.
        /// </summary>
        protected ViewTestImageProcessingEditor()
        {
            InitializeComponent();
        }

        public ViewTestImageProcessingEditor(ViewModelTestImageProcessingEditor viewmodel)
            : this()
        {
            _viewmodel = viewmodel;
            // XAML bindings in this window resolve against the view model from here on.
            DataContext = _viewmodel;

            // The handler is async, so WPF does not wait for it: the window closes at the first
            // await, and the dispose in finally runs after the awaited Close completes.
            Closing += async (_, _) =>
            {
                Utils45.OperatorLogSend(nameof(Closing));
                try
                {
                    // The camera preview is closed only when the currently selected camera control
                    // is a preview control.
                    if (_viewmodel.SelectedCameraControl is UserControlCameraPreview)
                        CameraViewModelAndViewRegistration.CloseCameraPreviewView(_viewmodel.SelectedCamera);
                    // The view model's Close runs only when StagePositionChangeRequired reports
                    // true.
                    if (_viewmodel.StagePositionChangeRequired())
                        await _viewmodel.Close().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    // Runs even when closing the preview or the view model threw.
                    _viewmodel?.Dispose();
                }
            };
        }

        #endregion Constructor

        #region Event handler

        // Function for close graphics window with all parameter - image processing
        private async void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(buttonOK_Click));
            try
            {
                // When IsCloseAllowed returns false nothing else happens and the window stays
                // open.
                if (_viewmodel.IsCloseAllowed(this))
                {
                    // save wire quality settings...
                    await _viewmodel.CloseEditorWithSaving().ConfigureAwait(false);

                    // The continuation after ConfigureAwait(false) may run off the UI thread, so
                    // DialogResult and Close are dispatched.
                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        DialogResult = true;
                        Close();
                    }, nameof(buttonOK_Click));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        // Function for close graphics window without all parameter - image processing
        private async void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(buttonCancel_Click));
            try
            {
                // The view model's Close is awaited before the window closes; the Closing handler
                // then calls it again if StagePositionChangeRequired still reports true.
                await _viewmodel.Close().ConfigureAwait(false);

                TaskServices.PerformInvokeDispatcherAction(Close, nameof(buttonCancel_Click));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        // function for recognize changed tab item
        private async void tabWireDetect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged is a routed event, so selectors inside the tabs also raise it
                // here; comparing with the stored index ignores those events and repeats.
                // _selection starts at 0, so the first tab needs no action.
                if (_selection != tabWireDetect.SelectedIndex)
                {
                    Utils45.OperatorLogSend(this, "tabWireDetect_SelectionChanged");
                    _selection = tabWireDetect.SelectedIndex;

                    switch (_selection)
                    {
                        case 0: // camera list not visible
                            // do nothing
                            break;
                        case 1: // camera list visible
                            // Example: switching to tab 1 away from the camera stage position
                            // moves there; switching while already there moves to the start point
                            // instead.
                            if (!_viewmodel.AtCameraStagePosition())
                                await _viewmodel.MoveToCameraStagePosition().ConfigureAwait(false);
                            else
                                await _viewmodel.MoveToStartPoint().ConfigureAwait(false);
                            // Runs only after the awaited move finishes, possibly off the UI
                            // thread.
                            _viewmodel.SetSelectedCamera();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonCameraSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Synchronous; the window itself is handed to the view model.
                _viewmodel.ShowCameraSettings(this);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The handlers below share one pattern: log, await a single view model operation, and
        /// report failures without rethrowing.
        /// </summary>
        private async void buttonGoToDistPerc_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await _viewmodel.GotoDistancePercentage().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void buttonGotoZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await _viewmodel.GotoZHeight().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void buttonGotoSafeZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await _viewmodel.GotoSafeZHeight().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void buttonRefreshSafeZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await _viewmodel.RefreshSafeZHeight().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void buttonRefreshZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await _viewmodel.RefreshZHeight().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Like the other handlers, a failure in taking the picture is handled here and does not
        /// escape this async void handler.
        /// </summary>
        private async void buttonImageProcessingEditor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // make picture before image processing editor is prepared
                await _viewmodel.MakePictureAsync().ConfigureAwait(false);
                // The picture is awaited first so the editor is prepared from the new picture;
                // preparation is dispatched to the UI thread because of ConfigureAwait(false).
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    // prepare image processing editor
                    _viewmodel.PrepareImageEditor();
                }, nameof(buttonImageProcessingEditor_Click));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion Event handler
    }
}
