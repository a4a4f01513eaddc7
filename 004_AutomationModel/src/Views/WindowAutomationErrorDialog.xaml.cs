/*
 * Shows an automation error to the operator, works out the operator level needed to clear it, and
 * records how the operator chose to resolve it in the public static ErrorDialogChoice. The full
 * constructor maps the exception, and any inner WELRORAApplicationException, to a required level
 * through IMachineParameters; if the user is below that level, Retry, Skip and Stop stay disabled
 * until ButtonAuthenticate_Click succeeds. Loaded and Unloaded switch joystick buttons and the
 * standby state on and off for as long as the dialog is shown. The recovery buttons (overload,
 * clear abort, null sensor, park, camera) act on the Tester and leave the dialog open. Retry and
 * Skip clear the abort flag, disable the joysticks and then close; Stop closes at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AutomationModel.Entries;
using WELRORA.AutoFocus.Models;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Views
{
    public partial class WindowAutomationErrorDialog : Window
    {
        /// <summary>
        /// The logging category name.
        /// </summary>
        private const string logCategoryName = "Automation";

        #region Informational Fields

        /// <summary>
        /// Indicates the user's choice of how to resolve the error.
        /// </summary>
        public static ENAutomationErrorResult ErrorDialogChoice;

        /// <summary>
        /// The logged-in operator.
        /// </summary>
        public IUser User { get; private set; }

        /// <summary>
        /// The machine.
        /// </summary>
        public ITester Tester { get; private set; }

        /// <summary>
        /// Indicates whether skipping remaining actions of the automation entry is an available user choice.
        /// </summary>
        public bool Skip { get; private set; }

        /// <summary>
        /// The user controls that provide direct access automation execution to substrate tranfer and fiducial recognition
        /// hardware and their status indiactors.
        /// </summary>
        public IEnumerable<IHasUIElementForStatusbar> ComponentsWithStatusBar { get; private set; }

        /// <summary>
        /// Lowest operator level allowed to pick Retry, Skip or Stop. It stays Operator when the
        /// parameterless constructor is used; the full constructor replaces it with the level
        /// mapped from the exception.
        /// </summary>
        private readonly EnOperatorLevel _minimumOperatorLevelToClear = EnOperatorLevel.Operator;

        #endregion

        /// <summary>
        /// The empty constructor required for XAML serialization enablement.
        /// </summary>
        public WindowAutomationErrorDialog()
        {
            InitializeComponent();
            // ErrorDialogChoice is static, so a value left by an earlier dialog would otherwise
            // carry over. Resetting it here makes Retry the result when the window is closed
            // without a button, unless authentication is later required.
            ErrorDialogChoice = ENAutomationErrorResult.Retry;
        }

        /// <summary>
        /// Used both to map exceptions to operator levels and, in ButtonAuthenticate_Click, to
        /// raise the user's level temporarily.
        /// </summary>
        private readonly IMachineParameters _machineParameters;

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the named controls used below
        /// already exist. The skip flag only decides whether the Skip button is shown.
        /// </summary>
        public WindowAutomationErrorDialog(ITester tester, Window owner, IUser user, string currentIndex, AutomationEntry entry, Exception exc, bool skip, IMachineParameters machineParameters) : this()
        {
            Utils45.LogCategoryNameAndMessage(logCategoryName, string.Format("{0}.ctor(currentIndex: {1}, {2}: '{3}', skip: {4})", nameof(WindowAutomationErrorDialog), currentIndex, exc.GetType().Name, exc.Message, skip));
            User = user;
            DataContext = this;
            Skip = skip;
            _machineParameters = machineParameters;
            Utils.HandleException(exc);
            // The level from the outer exception can only be raised, never lowered, by the inner
            // one. For example, if the outer exception maps to Operator and the inner
            // WELRORAApplicationException maps to a higher level, the higher level wins; if the
            // inner one maps lower, Operator is kept.
            _minimumOperatorLevelToClear = machineParameters.GetOperatorLevelForException(exc);
            if (exc.InnerException != null)
            {
                // When an inner exception exists, its two-level text is shown instead of the outer
                // message, which then appears only in the constructor's log line.
                textErrorMessage.Text = Utils.ExceptionToString2Levels(exc.InnerException);
                WELRORAApplicationException x = exc.InnerException as WELRORAApplicationException;
                if (x != null)
                {
                    if (machineParameters.GetOperatorLevelForException(x) > _minimumOperatorLevelToClear)
                    {
                        _minimumOperatorLevelToClear = machineParameters.GetOperatorLevelForException(x);
                    }
                }
            }
            else
            {
                textErrorMessage.Text = exc.Message;
            }

            Utils.OperatorLogReceive($"{textErrorMessage.Text}");
            textAuthenticationRequirement.Text = EnumUtils.stringValueOf(_minimumOperatorLevelToClear);
            // If the user is below the required level, the three result buttons are locked and the
            // choice is preset to Stop. Closing the window without authenticating therefore yields
            // Stop rather than Retry.
            if (_minimumOperatorLevelToClear > user.OperatorLevel)
            {
                grpAuthenticationRequired.Visibility = Visibility.Visible;
                ButtonRetry.IsEnabled = false;
                ButtonSkip.IsEnabled = false;
                ButtonStop.IsEnabled = false;
                ErrorDialogChoice = ENAutomationErrorResult.Stop;
            }

            // WPF throws InvalidOperationException for some owners, such as a window that has not
            // been shown. The failure and the original exception are both logged, and the dialog
            // carries on without an owner.
            try
            {
                Owner = owner;
            }
            catch (System.InvalidOperationException caught)
            {
                Utils.HandleException(caught);
                Utils.HandleException(exc);
            }

            Tester = tester;
            if (skip)
            {
                ButtonSkip.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonSkip.Visibility = Visibility.Collapsed;
            }

            textCommand.Text = entry.TypeName;

            Loaded += WindowAutomationErrorDialog_Loaded;
            Unloaded += WindowAutomationErrorDialog_Unloaded;
            
            Closed += (s, e) => Utils45.OperatorLogSend(this, nameof(WindowAutomationErrorDialog) + "." + nameof(Closed));
            ButtonOverload.Click += ButtonOverload_Click;
            ButtonClearAbort.Click += ButtonClearAbort_Click;
            ButtonNullSensor.Click += ButtonNullSensor_Click;
            ButtonGotoPark.Click += ButtonGotoPark_Click;
            ButtonRetry.Click += ButtonRetry_Click;
            ButtonSkip.Click += ButtonSkip_Click;
            ButtonStop.Click += ButtonStop_Click;
            ButtonShowCamera.Click += ButtonShowCamera_Click;

            // A snapshot of the status bar components, exposed for binding through DataContext =
            // this.
            ComponentsWithStatusBar = new List<IHasUIElementForStatusbar>(Tester.GetComponentsWithStatusBarForModalWindows());
        }

        /// <summary>
        /// The error recovery is complete and this window is about to close.
        /// </summary>
        /// <param name="tester">The application model, which provides access to the attached fab utilities.</param>
        /// <returns>Empty task.</returns>
        private async Task PrepareToContinueAndClose(ITester tester)
        {
            // The abort flag is cleared before the joysticks are disabled and the window closes,
            // so the resumed automation does not see a stale abort.
            tester.AbortInProgress = false;

            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + "." + nameof(PrepareToContinueAndClose), () =>
            {
                tester.EnableJoysticks(false, false);
            }).ConfigureAwait(false);

            // After ConfigureAwait(false) this code may no longer be on the UI thread, so Close is
            // sent through the dispatcher.
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                Close();
            }, nameof(PrepareToContinueAndClose), true);
        }

        private async void WindowAutomationErrorDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the Loaded handler: joystick buttons are disabled, the standby time is
            // unlocked and the joysticks are switched off. This work runs as a task rather than on
            // the UI thread.
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + "." + nameof(WindowAutomationErrorDialog_Unloaded), () =>
            {
                Tester.GetJoystickButtonFuctionalityHandler().DisableJoystickButtons(true);
                Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.StandbyTimeUnlocked);

                Tester.EnableJoysticks(false, false);
            }).ConfigureAwait(false);
        }

        private async void WindowAutomationErrorDialog_Loaded(object sender, RoutedEventArgs e)
        {
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + "." + nameof(WindowAutomationErrorDialog_Loaded) + " ", () =>
            {
                Tester.GetJoystickButtonFuctionalityHandler().EnableJoystickButtons(true);
                Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.OperatorIdle);
            }).ConfigureAwait(false);
        }

        private async void btnShowJoystickControl_Click(object sender, RoutedEventArgs e)
        {
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + "." + nameof(btnShowJoystickControl_Click), () =>
            {
                // Joysticks are enabled with the Z_Axis_MAX speed request before the control
                // window opens. Because of ConfigureAwait(false), the window is then created
                // through the dispatcher.
                Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.Z_Axis_MAX);
            }).ConfigureAwait(false);
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                Utils.GetSimpleWindowClose("Move stage by pressing arrow keys", Tester.UserControlJoySticks, this, true).Show();
            }, nameof(btnShowJoystickControl_Click), true);
        }

        private async void BtnEnableJoysticks_Click(object sender, RoutedEventArgs e)
        {
            // Enable joystick axes.
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + "." + nameof(BtnEnableJoysticks_Click), () =>
            {
                Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.Z_Axis_MAX);
            }).ConfigureAwait(false);
        }

        private void ButtonAuthenticate_Click(object sender, RoutedEventArgs e)
        {
            // If elevation fails, nothing changes and the buttons stay locked. If it succeeds, the
            // buttons are unlocked and the choice returns to Retry, replacing the Stop preset by
            // the constructor.
            if (_machineParameters.TemporarilyElevateToOperatorLevel(_minimumOperatorLevelToClear, this))
            {
                grpAuthenticationRequired.Visibility = Visibility.Collapsed;
                ButtonRetry.IsEnabled = true;
                ButtonSkip.IsEnabled = true;
                ButtonStop.IsEnabled = true;
                ErrorDialogChoice = ENAutomationErrorResult.Retry;
            }
        }

        private async void ButtonOverload_Click(object s, RoutedEventArgs e)
        {
            // RunningAutomation is saved and cleared while the overload window is shown, then
            // restored. Joysticks run at minimum speed on all axes during the resolution;
            // afterwards the Z_Axis_MAX request is made and the joysticks are disabled.
            bool previousRunningAutomation = Tester.RunningAutomation;
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + ".ButtonOverload", () =>
            {
                Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.X_Y_Z_Axis_MIN);
                Tester.RunningAutomation = false;
            }).ConfigureAwait(false);
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // ShowDialog blocks inside the dispatcher action until the overload window closes,
                // so the second task starts only after the operator is done.
                Tester.GetResolveSensorOverloadWindow(this).ShowDialog();
            }, ".ctor", true);
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + ".ButtonOverload", () =>
            {
                Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.Z_Axis_MAX);
                Tester.EnableJoysticks(false, false);
            }).ConfigureAwait(false);
            // The abort flag is cleared only after the whole overload sequence has finished.
            Tester.AbortInProgress = false;
            Tester.RunningAutomation = previousRunningAutomation;
        }

        /// <summary>
        /// Handles the Clear Abort button click  event: clear the abort status.
        /// </summary>
        /// <param name="s">Unused.</param>
        /// <param name="e">Unused.</param>
        private void ButtonClearAbort_Click(object s, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonClearAbort.Click");
            // Only the flag is cleared; the dialog stays open, and a result must still be chosen.
            Tester.AbortInProgress = false;
        }

        /// <summary>
        /// Handles the null sensor button click event.
        /// </summary>
        /// <param name="s">The button sender.</param>
        /// <param name="e">unused.</param>
        private async void ButtonNullSensor_Click(object s, RoutedEventArgs e)
        {
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + ".ButtonNullSensor.Click", () =>
            {
                // NullSensor runs before the abort flag is cleared, so if it throws, the flag is
                // left unchanged.
                Tester.NullSensor();
                Tester.AbortInProgress = false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles the park button click event.
        /// </summary>
        /// <param name="s">The button sender.</param>
        /// <param name="e">unused.</param>
        private async void ButtonGotoPark_Click(object s, RoutedEventArgs e)
        {
            // Automation is marked as not running for the park move and set back to its saved
            // value afterwards.
            bool runningAutomation = Tester.RunningAutomation;
            Tester.RunningAutomation = false;
            await TaskServices.RunTask(nameof(WindowAutomationErrorDialog) + ".ButtonGotoPark", () =>
            {
                Tester.EnableJoysticks(false, false);
                Tester.PerformPark();
            }).ConfigureAwait(false);
            Tester.RunningAutomation = runningAutomation;
        }

        /// <summary>
        /// ButtonRetry_Click occurs via code or by a user going to Command menu \ Automation \ Retry
        /// </summary>
        /// <param name="s">unused.</param>
        /// <param name="e">unused.</param>
        private async void ButtonRetry_Click(object s, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRetry.Click");
            // The choice is set before the await, so it is already in place by the time the window
            // closes.
            ErrorDialogChoice = ENAutomationErrorResult.Retry;
            await PrepareToContinueAndClose(Tester).ConfigureAwait(false);
        }
        
        /// <summary>
        /// ButtonSkip_Click occurs via code or by a user going to Command menu \ Automation \ Skip.  
        /// </summary>
        /// <param name="s">unused.</param>
        /// <param name="e">unused.</param>
        private async void ButtonSkip_Click(object s, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSkip.Click");
            // Reachable only when the constructor was given skip as true, because otherwise the
            // button is collapsed.
            ErrorDialogChoice = ENAutomationErrorResult.Skip;

            await PrepareToContinueAndClose(Tester).ConfigureAwait(false);
        }

        /// <summary>
        /// Terminate all automation execution.
        /// </summary>
        /// <param name="s">Unused.</param>
        /// <param name="e">Unused.</param>
        private void ButtonStop_Click(object s, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonStop.Click");
            // Unlike Retry and Skip, Stop closes directly on the UI thread. It does not clear the
            // abort flag or disable the joysticks; only the Unloaded handler disables them.
            ErrorDialogChoice = ENAutomationErrorResult.Stop;
            Close();
        }

        private void ButtonShowCamera_Click(object s, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonShowCamera.Click");
            try
            {
                // The rights evaluator is built from the dialog's user, so the camera parameters
                // are limited to that user's rights.
                IUserRightsEvaluator userRightsEvaluator =
                    UserRightsEvaluatorSimple.Create_UserRightsEvaluator(this, User);

                UIElement uiElement = Tester.GetUserControlCameraAndFiducialRecognitionParameters(
                    userRightsEvaluator, null, true, true, false, null);

                // Opened non-modally, so the error dialog stays usable; any failure while building
                // it is handled and the dialog remains open.
                Window window = Utils.GetSimpleWindowClose("Parameters for camera and fiducial recognition", uiElement,
                    this, false);
                window.Show();
            }
            catch (System.Exception caught)
            {
                Utils.HandleException(caught);
            }
        }
    }
}
