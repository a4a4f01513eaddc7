/*
 * Code-behind for the automation editor panel. It sets a supplied ViewModelAutomationEditor as the
 * DataContext and turns each button, checkbox and key event into a call on that view model.
 * Loading registers the hosting window with the ViewModelAutomationCommands singleton and with
 * GenericRunSettings.ParentWindow. Unloading tears down the camera preview, disposes the view
 * model and resets both registrations. Every button handler first records the operator action with
 * Utils45.OperatorLogSend, then runs its work inside try/catch so failures go to
 * Utils.HandleException instead of escaping the event. Per-row buttons find their entry through
 * the button's own DataContext.
 */
using AutomationModel.Entries;
using AutomationModel.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewUserControlAutomationEditor.xaml
    /// </summary>
    public partial class ViewUserControlAutomationEditor : UserControl
    {
        /// <summary>
        /// Injected view model; it is also the DataContext, so XAML bindings and these handlers act
        /// on the same instance, and Unloaded disposes it.
        /// </summary>
        readonly ViewModelAutomationEditor _viewmodel;

        public ViewUserControlAutomationEditor(ViewModelAutomationEditor viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            this.DataContext = _viewmodel;
        }

        private void ViewUserControlAutomationEditor_Loaded(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ViewUserControlAutomationEditor_Loaded));
            try
            {
                // Window.GetWindow returns the Window hosting this control. The singleton receives
                // it before _viewmodel.Loaded runs, and ParentWindow receives it afterwards;
                // Unloaded undoes both.
                ViewModelAutomationCommands.Instance.SetEditorWindow(Window.GetWindow(this));
                _viewmodel.Loaded();
                GenericRunSettings.ParentWindow = Window.GetWindow(this);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ViewUserControlAutomationEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ViewUserControlAutomationEditor_Unloaded));
            try
            {
                // The pattern match skips teardown when the overlay or preview is null or of
                // another type. After Deinitialize the property is cleared, so the view model no
                // longer holds the deinitialized preview when it is disposed.
                if (_viewmodel.GraphicalOverlay?.CameraPreview is WELRORA.CameraService.UI.Views.UserControlCameraWithOverlay preview)
                {
                    preview.Deinitialize();
                    _viewmodel.GraphicalOverlay.CameraPreview = null;
                }
                // The view model is disposed only after the preview teardown. If Dispose throws,
                // the two resets below are skipped and the exception goes to HandleException.
                // ParentWindow falls back to GenericRunSettings.MainWindow, not to null.
                _viewmodel.Dispose();
                ViewModelAutomationCommands.Instance.SetEditorWindow(null);
                GenericRunSettings.ParentWindow = GenericRunSettings.MainWindow;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonAddBefore_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonAddBefore_Click));
            try
            {
                // The same flag goes to ChooseItem and AddChosenItemAsync; this handler passes
                // false and ButtonAddAfter_Click passes true. When ChooseItem returns anything
                // other than an AutomationEntry, null included, nothing is added.
                if (_viewmodel.ChooseItem(false) is AutomationEntry newAutomation)
                {
                    await _viewmodel.AddChosenItemAsync(newAutomation, false).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonAddAfter_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonAddAfter_Click));
            try
            {
                if (_viewmodel.ChooseItem(true) is AutomationEntry newAutomation)
                {
                    await _viewmodel.AddChosenItemAsync(newAutomation, true).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonDelete_Click));
            try
            {
                _viewmodel.Delete();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void TreeView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Modifier state is read from the keyboard, not from e.Key, and both flags are
                // recomputed on every key down. Pressing a plain key without Ctrl or Shift
                // therefore clears them.
                _viewmodel.MultiSelect = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                _viewmodel.ShiftSelect = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error while performing ViewUserControlAutomationEditor.TreeView_KeyDown");
                Utils.HandleException(ex);
            }
        }

        private void TreeView_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Any key release clears both flags, even while another modifier is still held.
                _viewmodel.MultiSelect = false;
                _viewmodel.ShiftSelect = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error while performing ViewUserControlAutomationEditor.TreeView_KeyUp");
                Utils.HandleException(ex);
            }
        }

        private void ButtonSelectAll_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonSelectAll_Click));
            try
            {
                _viewmodel.SelectAll();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonAction_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonAction_Click));
            if (sender is Button button)
            {
                try
                {
                    // A row button's DataContext is the entry of its row. The as-cast passes null
                    // to ActionAsync when that DataContext is not an IndexedAutomationEntry.
                    await _viewmodel.ActionAsync(button.DataContext as IndexedAutomationEntry).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        private async void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonRefresh_Click));
            try
            {
                if (sender is Button button)
                {
                    // Same row lookup as ButtonAction_Click, handed to RefreshAsync.
                    await _viewmodel.RefreshAsync(button.DataContext as IndexedAutomationEntry).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonTeach_Click(object sender, System.EventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonTeach_Click));
            if (sender is Button button)
            {
                try
                {
                    IndexedAutomationEntry teachPoint = button.DataContext as IndexedAutomationEntry;
                    // The row entry and the hosting window both go to Teach; a DataContext of
                    // another type yields a null entry.
                    await _viewmodel.Teach(teachPoint, Window.GetWindow(this)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        private void ButtonRunFromHere_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonRunFromHere_Click));
            if (sender is Button button)
            {
                try
                {
                    IndexedAutomationEntry startEntry = button.DataContext as IndexedAutomationEntry;
                    // The run starts at this row's Index, while ButtonRun_Click passes null
                    // instead. Index is read directly, so a DataContext that is not an
                    // IndexedAutomationEntry throws here and ends in HandleException.
                    _viewmodel.RunAutomation(Window.GetWindow(this), startEntry.Index);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        private void ButtonRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonRun_Click));
            try
            {
                _viewmodel.RunAutomation(Window.GetWindow(this), null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonStop_Click));
            try
            {
                // The reason text is passed through to Stop. Awaiting the call inside try means
                // Stop's exceptions reach HandleException.
                await _viewmodel.Stop("Stop button clicked.").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonResume_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonResume_Click));
            try
            {
                _viewmodel.Resume();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonVerify_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonVerify_Click));
            try
            {
                // ParentWindow is reassigned to this control's window just before Verify runs, so
                // it does not depend on the value Loaded stored.
                GenericRunSettings.ParentWindow = Window.GetWindow(this);
                await _viewmodel.Verify().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonCameraSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonCameraSettings_Click));
            try
            {
                _viewmodel.CameraSettings(Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonCamera_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonCamera_Click));
            if (sender is Button button)
            {
                try
                {
                    // This CameraSettings overload takes the row entry plus the window;
                    // ButtonCameraSettings_Click uses the overload taking only the window.
                    await _viewmodel.CameraSettings(button.DataContext as IndexedAutomationEntry, Window.GetWindow(this)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        private async void ButtonMoveTo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonMoveTo_Click));
            if (sender is Button button)
            {
                try
                {
                    await _viewmodel.MoveTo(button.DataContext as IndexedAutomationEntry, Window.GetWindow(this)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        private async void CheckLiveImage_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(CheckLiveImage_Checked));
            try
            {
                // ShowCameraControl runs only after VerifyCamera completes without throwing; a
                // failure skips it and goes to HandleException.
                await _viewmodel.VerifyCamera();
                _viewmodel.ShowCameraControl();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void CheckLiveImage_Unchecked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(CheckLiveImage_Unchecked));
            try
            {
                _viewmodel.LiveImageUnchecked();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonConfigureEasyAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonConfigureEasyAutomation_Click));
            try
            {
                _viewmodel.ConfigureEasyAutomation();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonSave_Click));
            try
            {
                // The save runs through TaskServices.RunTask under the name
                // "ViewUserControlAutomationEditor.ButtonSave_Click". That name is built from two
                // nameof parts joined by a '.' char, and NoTaskPerformingSaveAutomation is wrapped
                // as an Action.
                await WELRORA.Wpf.MVVM.TaskServices.RunTask(nameof(ViewUserControlAutomationEditor) + '.' + nameof(ButtonSave_Click), new Action(_viewmodel.NoTaskPerformingSaveAutomation)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+Up and Ctrl+Down execute the singleton's move commands with a null parameter.
            // The test runs on key release and checks only the left Ctrl key, so left Ctrl must
            // still be held when the arrow key is released.
            if (e.Key == Key.Up && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                ViewModelAutomationCommands.Instance.MoveUpCommand.Execute(null);
            }
            else if (e.Key == Key.Down && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                ViewModelAutomationCommands.Instance.MoveDownCommand.Execute(null);
            }
        }

        private void ButtonAdvancedAutomationSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonAdvancedAutomationSettings_Click));
            try
            {
                // Like the other settings handlers, this passes the hosting window along to the
                // view model call.
                _viewmodel.AdjustAdvancedAutomationSettingsForTester(Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonShapeModelSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonShapeModelSettings_Click));
            try
            {
                _viewmodel.ShapeModelModelManagement(Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
