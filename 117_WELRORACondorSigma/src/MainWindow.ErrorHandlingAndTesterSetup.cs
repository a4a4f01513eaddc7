/*
 * Turns exceptions raised anywhere in the application into entries of the window's error lists, a
 * log file line, a status-bar message and optional buzzer, message window or stacklight signals.
 * Per-error overrides from ErrorOverrides.xml are loaded lazily into a shared static table, and
 * both the reporting path and any override editor go through that table. Application-wide events
 * (exceptions, progress, user changes, sensor assembly changes, plug changes, session end) arrive
 * through handlers in this file. Tester setup runs once at startup under a modal wait window. The
 * Closing handler can move the machine to a safe position before the window finally closes and
 * releases devices.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data.Entity.Core;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.DatabaseFunctionality;
using WELRORA.HalconScriptRunner.ServiceUI;
using WELRORA.QueryModel.Service;
using WELRORA.CondorSigma.Bootstrapper;
using WELRORA.CondorSigma.Properties;
using Settings = WELRORA.CondorSigma.Properties.Settings;
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.Lights.Common;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using WELRORA.Wpf.MVVM;

#endregion

namespace WELRORA.CondorSigma;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public sealed partial class MainWindow : Window, IUserRightsEvaluator, IMefCompositionRoot
{
    #region Methods

    /// <summary>
    /// Decides how one application exception is shown and signalled. Overrides are keyed by
    /// CombinedErrorNumber and apply only to distinguishable exceptions. Non-distinguishable
    /// exceptions never accumulate and always use their own settings. A stacklight state is
    /// produced only by an override, so without one the caller leaves the stacklight untouched.
    /// </summary>
    public static void DetermineErrorHandlingParameters(WELRORAApplicationException ex, out bool accumulateErrors, out ErrorSeverity errorSeverity, out bool showInMessageBox, out bool soundBuzzer, out IStacklightState stacklightState, out EnOperatorLevel minimumOperatorLevelToClear)
    {
        // Called for its side effect of filling the static table on first use; the result is read
        // from the field below.
        GetErrorOverrides();
        ErrorOverrides errorOverride = null;
        // When no table exists (file absent or unreadable), the lookup is skipped and
        // errorOverride stays null.
        _lookupTableErrorOverrides?.TryGetValue(ex.CombinedErrorNumber, out errorOverride);
        if (ex.IsDistinguishable)
        {
            // Accumulation always comes from the exception itself; an override can change how an
            // error is shown but not whether identical errors are merged.
            accumulateErrors = ex.Accumulate;
            if (errorOverride == null)
            {
                errorSeverity = ex.ErrorSeverity;
                showInMessageBox = ex.ShowInMessageBox;
                soundBuzzer = ex.SoundBuzzer;
                stacklightState = null;
                minimumOperatorLevelToClear = (EnOperatorLevel)ex.MinimumOperatorLevelToClear;
            }
            else
            {
                errorSeverity = errorOverride.ErrorSeverity;
                showInMessageBox = errorOverride.ShowInMessageBox;
                soundBuzzer = errorOverride.SoundBuzzer;
                stacklightState = errorOverride.StacklightState;
                minimumOperatorLevelToClear = errorOverride.MinimumOperatorLevelToClear;
            }
        }
        else
        {
            // Errors that cannot be told apart are always added as separate lines, never merged
            // into a counter.
            accumulateErrors = false;
            errorSeverity = ex.ErrorSeverity;
            showInMessageBox = ex.ShowInMessageBox;
            soundBuzzer = ex.SoundBuzzer;
            stacklightState = null;
            minimumOperatorLevelToClear = (EnOperatorLevel)ex.MinimumOperatorLevelToClear;
        }
    }

    /// <summary>
    /// Loads the override table at most once per process. A missing or unreadable file leaves the
    /// table null, and the flag stops any retry. Only SaveErrorOverrides can fill the table later.
    /// </summary>
    public static IDictionary<string, ErrorOverrides> GetErrorOverrides()
    {
        if (_lookupTableErrorOverrides == null && !_errorOverridesReadAttemptedOnce)
        {
            // The flag is set before the read, so an exception while reading still counts as the
            // single attempt.
            _errorOverridesReadAttemptedOnce = true;
            string errorOverridesFile = System.IO.Path.Combine(UtilsManaged.Utils.BaseDir, "ErrorOverrides.xml");
            if (System.IO.File.Exists(errorOverridesFile))
                try
                {
                    _lookupTableErrorOverrides = ErrorOverrides.ReadConfigFile(errorOverridesFile);
                }
                catch (Exception ex)
                {
                    // A corrupt file is only traced; reporting continues with each exception's own
                    // settings.
                    Trace.WriteLine(UtilsManaged.Utils.DescribeException(ex));
                }
        }
        return _lookupTableErrorOverrides;
    }


    /// <summary>
    /// Writes the overrides back to ErrorOverrides.xml and, only after a successful write, makes
    /// them the live table. Any failure returns false and leaves the cached table as it was.
    /// </summary>
    public static bool SaveErrorOverrides(IDictionary<string, ErrorOverrides> errorOverrides)
    {
        try
        {
            string errorOverridesFile = System.IO.Path.Combine(UtilsManaged.Utils.BaseDir, "ErrorOverrides.xml");
            ErrorOverrides.WriteConfigFile(errorOverridesFile, errorOverrides);
            // Later calls to DetermineErrorHandlingParameters see the saved values at once,
            // without reading the file again.
            _lookupTableErrorOverrides = errorOverrides;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Routes an application exception to the resolvable or general error list, then raises the
    /// signals chosen by DetermineErrorHandlingParameters. The severity is copied onto the
    /// BaseError before it is added, so the list entry carries any overridden severity.
    /// </summary>
    private void HandleApplicationException(WELRORAApplicationException ex, BaseError baseError)
    {
        baseError.CombinedErrorNumber = ex.CombinedErrorNumber;
        DetermineErrorHandlingParameters(ex, out bool accumulateErrors, out ErrorSeverity errorSeverity, out bool showInMessageBox, out bool soundBuzzer, out IStacklightState stacklightState, out EnOperatorLevel minimumOperatorLevelToClear);
        baseError.ErrorSeverity = errorSeverity;

        switch (ex)
        {
            // Resolvable errors get their own list, lock and counter; SetupTester shows this list
            // to the operator in a dialog after setup.
            case ResolvableException:
                lock (_syncObjectResolvableErrors)
                {
                    NrOfResolvableErrors = AddError(ResolvableErrors, baseError, accumulateErrors);
                }

                break;
            default:
                lock (_syncObjectErrors)
                {
                    NrOfErrors = AddError(Errors, baseError, accumulateErrors);
                }

                break;
        }


        // The buzzer window is used only when a buzzer device exists; without one, the
        // message-window setting decides.
        if (soundBuzzer && Buzzer != null)
            ShowBuzzerWindow(ex.Message);
        else if (showInMessageBox)
            // preferrably the buzzer window is shown - so avoid opening both
            ShowMessagesWindow();

        // Both the real and the mock stacklight receive the state; either may be absent.
        if (stacklightState != null)
        {
            _stackLight?.SetState(stacklightState);
            _mockStacklight?.SetState(stacklightState);
        }
    }

    /// <summary>
    /// Adds an error to the front of a list, newest first, or, when accumulating, bumps the counter
    /// of the first existing entry that IncrementNumberIfEqual accepts. For example, a second
    /// identical timeout with accumulate set leaves one line with its count raised instead of two
    /// lines. Returns the collection's Count as read when this method returns.
    /// </summary>
    private int AddError(IList<BaseError> errorCollection, BaseError baseError, bool accumulate)
    {
        bool add = true;
        if (accumulate)
            lock (errorCollection)
            {
                // If possible, we do not add a new error, but increase the counter of the preceding error.
                foreach (BaseError error in errorCollection)
                    if (error.IncrementNumberIfEqual(baseError))
                    {
                        add = false;
                        // no new error is added, only the number of identical errors is increased. These errors, are all added on one single line
                        break;
                    }
            }

        // The insert is handed to QueueInvoke rather than done inline, and it takes the same list
        // lock as the accumulation scan above.
        if (add)
            WpfControlExtensions.QueueInvoke(() =>
            {
                try
                {
                    lock (errorCollection)
                    {
                        errorCollection.Insert(0, baseError);
                    }
                }
                catch (Exception ex)
                {
                    // A failed insert is only traced, so the error that was being reported is lost
                    // from the list.
                    Trace.WriteLine(UtilsManaged.Utils.DescribeException(ex));
                }
            });

        return errorCollection.Count;
    }


    /// <summary>
    /// Common entry for every reported exception. It builds the list entry, dispatches it, appends
    /// it to the all-errors file, shows the message on the status bar and forwards it to a remote
    /// host if one is attached.
    /// </summary>
    private void HandleException(Exception ex)
    {
        BaseError baseError = new()
        {
            TimeStamp = DateTime.Now,
            ErrorString = ex.ExceptionToString2Levels(),
            Ex = ex
        };

        if (ex is WELRORAApplicationException exception)
        {
            HandleApplicationException(exception, baseError);
        }
        else
        {
            // Exceptions outside the application hierarchy carry no handling settings, so they
            // always go to the general list and are always accumulated.
            NrOfErrors = AddError(Errors, baseError, true);
        }

        // The lock keeps concurrent reports from writing to the error file at the same time.
        lock (_syncObjectErrorFile)
        {
            // This is (definitive) logging
            System.IO.File.AppendAllText(UtilsManaged.Utils.PathAllErrors, baseError + Environment.NewLine, System.Text.Encoding.UTF8);
        }
        // Temporarily show message on status bar as well
        TextualState = ex.Message;
        // With ResetErrorMessagesOnStatusBar off, the infinite timeout keeps the error text until
        // the next message replaces it.
        TextualStateType = TextualStateType.Error;

        // start a timer to reset the stave bar message after 15 seconds, this could have been done with background worker ans status report (but this was much easier..)
        if (Settings.Default.ResetErrorMessagesOnStatusBar)
            ResetTextualStateTimer(TimeSpan.FromSeconds(15));
        else
            ResetTextualStateTimer(Timeout.InfiniteTimeSpan);

        // The field is read once into a local, so the null check and the call use the same host.
        IRemoteHost remoteHost = _remoteHost;
        remoteHost?.ReportException(ex);
    }

    /// <summary>
    /// Handler for exceptions raised through Utils. A failure inside HandleException is only traced
    /// and not passed back into the error path.
    /// </summary>
    private void Utils_ApplicationExceptionOccurred(object sender, ApplicationExceptionEventArgs e)
    {
        Utils45.LogStartBackgroundTask(this, null);
        try
        {
            HandleException(e.ex);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(UtilsManaged.Utils.DescribeException(ex));
        }
    }

    /// <summary>
    /// Only a change of the selected method matters here; it appears in the window title.
    /// </summary>
    private void MachineParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(MachineParameters.CurrentlySelectedMethod):
                SetTitle();
                break;
        }
    }

    /// <summary>
    /// Shows progress text on the status bar for 30 seconds. Only the start (0%) and end (100%) of
    /// a step are traced, right-aligned to three characters, for example "Status [  0%]:
    /// 'Loading'". The status text is set even when the description is null or empty.
    /// </summary>
    private void Utils_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        string description = e.UserState as string;
        if (e.ProgressPercentage == 0 || e.ProgressPercentage == 100)
            if (!string.IsNullOrEmpty(description))
                Trace.WriteLine($@"Status [{e.ProgressPercentage,3}%]: '{description}'");

        TextualState = description;
        TextualStateType = TextualStateType.Message;

        // start a timer to reset the status bar message after 30 seconds, this could have been done with background worker and status reports
        // However, this was much easier..
        ResetTextualStateTimer(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Reacts to a login or logout. It first sets up the joystick for the new user on the tester,
    /// then updates authorisations, role flags, title and system state. Each part has its own
    /// catch, so a joystick failure does not block the authorisation update.
    /// </summary>
    private async void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
    {
        Utils45.LogFunctionCall(this);
        if (Tester != null)
            try
            {
                // The tester is cast to the editing and control interfaces; a tester lacking one
                // of them throws here and lands in the catch below.
                IJoystickButtonFunctionalityHandler joystickButtonFunctionalityHandler = ((ITesterSupportForEditingMethods)Tester).GetJoystickButtonFuctionalityHandler();
                ((ITesterSupportForEditingMethods)Tester).AddBaseJoystickCommandsForTester();
                joystickButtonFunctionalityHandler.EnableJoystickButtons(true);
                ((IGeneralControlApi)Tester).SetMaxJoystickSpeed(OperatorJoystickSpeedRequestLevel.FullSpeed);
                // Joysticks are enabled only for a user whose JoystickSpeedLevel is at least
                // DualSpeed. A logout (null user) disables them.
                if (e.User != null)
                    await Task.Run(() =>
                    {
                        try
                        {
                            ((IGeneralControlApi)Tester).EnableJoysticks((int)e.User.JoystickSpeedLevel >= (int)OperatorJoystickSpeedRequestLevel.DualSpeed);
                        }
                        catch (JoystickCannotBeEnabledWhenOnlineRemoteException joystickCannotBeEnabledWhenOnlineRemoteException)
                        {
                            // Refusal while the tester is online to a remote host is reported as
                            // an expected exception, apart from other failures.
                            Utils.HandleExpectedException(joystickCannotBeEnabledWhenOnlineRemoteException);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }).ConfigureAwait(false);
                else
                    ((IGeneralControlApi)Tester).EnableJoysticks(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

        // After ConfigureAwait(false) the rest may run on a pool thread, so the work touching
        // window state goes through Invoke.
        this.Invoke(() =>
        {
            try
            {
                // Database problems while loading authorisations are reported, but the role flags
                // below are still set.
                try
                {
                    SetUserAuthorizations();

                    SpcQueryModelService?.SetQueryScreenAuthorisations(SoftwareAuthorisations.Authorisations, MachineParameters.CurrentUser?.IsWELRORAUser ?? false);

                    WELRORA.SPCModel.SPCModel.SetTestScreenAuthorisations(SoftwareAuthorisations.Authorisations);

                    if (placeHolderTesterState.Content is CoreCondorSigma.UserControlTesterStatus userControlTesterStatus)
                        userControlTesterStatus.SetAuthorisations();
                }
                catch (System.Data.EntityCommandExecutionException ex)
                {
                    Utils.HandleException(ex);
                }
                catch (DatabaseShouldBeUpgradedException ex)
                {
                    Utils.HandleException(ex);
                }
                catch (EntityException ex)
                {
                    Utils.HandleException(ex);
                }

                // Role flags are derived from the user; a logout clears all of them.
                User = e.User;

                if (User != null)
                {
                    IsDeveloper = User.IsDeveloper;
                    IsWELRORAUser = User.IsWELRORAUser;
                    IsEngineer = User.IsEngineer;
                    IsSupervisor = User.IsSupervisor;
                    // You already need to be an operator to get here.
                    IsOperator = true;
                    SetUserUnits();
                    SetDatabaseButtons();
                    ResolveAndInitializeServices();
                }
                else
                {
                    IsDeveloper = false;
                    IsWELRORAUser = false;
                    IsEngineer = false;
                    IsSupervisor = false;
                    IsOperator = false;
                }

                SetTitle();

                // The throw happens after authorisations, flags and title are already updated; the
                // outer catch reports it, and the system state is then left unchanged.
                if (Tester == null)
                    throw new CondorSigmaException("Tester not connected", ApplicationErrors.NotConnected);

                // The system state call runs on a background task without being awaited, so the UI
                // update does not wait for the tester.
                Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Set SystemState");
                    // In case of an accepted authorisation: entering user is welrora user or engineer => engineering time
                    try
                    {
                        // WELRORA users and engineers both count as engineering test time;
                        // everyone else counts as display-only time.
                        if (IsWELRORAUser)
                            Tester.SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime.EngineeringTest);
                        else if (IsEngineer)
                            Tester.SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime.EngineeringTest);
                        else Tester.SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime.DisplayOnlyTime);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        });
    }

    /// <summary>
    /// Display units are refreshed whenever the tester reports a different active sensor assembly;
    /// any failure goes to the common error path.
    /// </summary>
    private void Tester_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e)
    {
        Utils45.LogStartBackgroundTask();
        try
        {
            SetUserUnits();
        }
        catch (CollectedDatabaseFunctionsException collectedDatabaseFunctionsException)
        {
            Utils.HandleException(collectedDatabaseFunctionsException);
        }
        catch (Exception ex)
        {
            Utils.HandleException(ex);
        }
    }

    /// <summary>
    /// Without a tester this does nothing. The runner is resolved and stored on the tester before
    /// Initialize is called on it.
    /// </summary>
    private void InitializeHalconScriptRunner()
    {
        if (Tester == null)
            return;
        Tester.HalconScriptRunner = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IHalconScriptRunnerServiceUi>();
        Tester.HalconScriptRunner.Initialize(Tester);
    }


    /// <summary>
    /// Clears the saved position of any camera the camera management service knows but the tester's
    /// camera-to-stage mapping lacks. For example, saved cameras A, B and C against a tester
    /// mapping of A and C set B to -1. Cameras only in the tester mapping are left alone.
    /// </summary>
    private void CheckCameraMapping(CoreCondorSigma.CoreCondorSigma sigma)
    {
        List<CoreCondorSigma.CameraToStagePositionMapping> ccsMapping = sigma.GetCameraToStagePositionMappings();

        Dictionary<string, int> cmsMapping = _cameraManagementService.GetSavedCameraMapping();
        List<string> missingCamerasFromCcsMapping = [];
        foreach (string serialNumber in cmsMapping.Keys)
            if (!ccsMapping.Select(c=> c.CameraSerialNumber).Contains(serialNumber))
                missingCamerasFromCcsMapping.Add(serialNumber);

        // Reset these camera positions
        foreach (string missingSerialNumber in missingCamerasFromCcsMapping)
            _cameraManagementService.SetCameraPosition(missingSerialNumber, -1);
    }

    /// <summary>
    /// Returns false rather than throwing when no tester or measurement unit is present.
    /// </summary>
    private bool MuIsInSpreadPosition()
    {
        IMeasurementUnit mu = Tester?.MeasurementUnit;
        if (mu == null) return false;
        return mu.InBetween2Sensors;
    }

    /// <summary>
    /// When parking follows, the lower of the two Z targets is used, so one move serves both. For
    /// example, rotation Z 50 and park Z 30 give 30 with parking and 50 without.
    /// </summary>
    private static double GetBestPositionForUnspreading(bool haveToParkToo, double absPositionRmuRotationZ, double absPositionParkZ)
    {
        return haveToParkToo ? Math.Min(absPositionRmuRotationZ, absPositionParkZ) : absPositionRmuRotationZ;
    }

    /// <summary>
    /// Rotates the measurement unit back into sensor position. Z is moved first and only when the
    /// current Z is above the target, for example from 80 down to 50; a current Z of 40 is left as
    /// it is. The camera optimisation is switched off only after that move.
    /// </summary>
    private void PerformUnspread(bool haveToParkToo)
    {
        Utils45.LogFunctionCall(this);
        IMeasurementUnit mu = Tester?.MeasurementUnit;
        if (mu == null) return;

        Utils.ReportProgress("Rotating RMU back into sensor position");
        Position currentPosition = Tester.GetPosition(false, true);
        double targetZ = GetBestPositionForUnspreading(haveToParkToo, Tester.AbsPositionRmuRotationZ, Tester.AbsPositionParkZ);
        if (currentPosition.z > targetZ)
            Tester.LinearAxisMoveAbsolute(LinearAxis.Z, targetZ, true);

        mu.OptimizeForCameraPosition(false);
        Utils.ReportProgress("RMU back into sensor position");
    }

    /// <summary>
    /// Set after the park and unspread pass, so the second Close call skips both the confirmation
    /// and the park dialog.
    /// </summary>
    private bool _closingMovesDone;

    /// <summary>
    /// Handles closing in up to two passes. The first pass may ask for confirmation and offer to
    /// unspread or park; if moves are chosen, it cancels this close, runs them and calls Close
    /// again. The final pass closes child windows, saves settings, logs errors, turns lights off
    /// and releases devices.
    /// </summary>
    private async void MainWindow_Closing(object sender, CancelEventArgs e)
    {
        // The confirmation is skipped on the second pass, when confirmation is turned off, or when
        // _skipConfirmClose is set.
        if (!_closingMovesDone && MachineParameters.ConfirmBeforeClose && !_skipConfirmClose)
        {
            MessageBoxResult result = Utils.MessageBoxImpl.MessageBoxShow(this, "Are you sure you want to close the Sigma Application?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (result != MessageBoxResult.Yes)
            {
                e.Cancel = true;
                return;
            }
        }

        string callingFunctionName = Utils45.GetNameOfCallingFunction();
        Utils45.OperatorLogSend(this);

        try
        {
            bool muIsInSpreadPosition = MuIsInSpreadPosition();
            bool makesSenseToAskForParking = MakesSenseToAskForParking();
            // The park dialog appears only when there is something to do: the unit is spread or
            // parking makes sense.
            if (!_closingMovesDone && (muIsInSpreadPosition || makesSenseToAskForParking))
            {
                WindowAskToParkEtc windowAskToParkEtc = new(muIsInSpreadPosition, makesSenseToAskForParking);
                bool? dialogResult = windowAskToParkEtc.ShowDialog();
                if (dialogResult == true)
                {
                    Utils.OperatorLogSend($"{nameof(windowAskToParkEtc.SensorShouldBeRotatedBack)}: {windowAskToParkEtc.SensorShouldBeRotatedBack}, {nameof(windowAskToParkEtc.SigmaShouldBeParked)}: {windowAskToParkEtc.SigmaShouldBeParked}");
                    // Each move needs both the machine condition and the operator's choice; for
                    // example, a spread unit with "rotate back" unticked is not moved.
                    bool haveToUnspread = muIsInSpreadPosition && windowAskToParkEtc.SensorShouldBeRotatedBack;
                    Trace.WriteLine($"{nameof(haveToUnspread)}: {haveToUnspread}");
                    bool haveToPark = makesSenseToAskForParking && windowAskToParkEtc.SigmaShouldBeParked;
                    Trace.WriteLine($"{nameof(haveToPark)}: {haveToPark}");

                    // The awaited task lets the UI keep working. e.Cancel is read when this
                    // handler first awaits, so this close is cancelled and the window is closed
                    // again on the UI thread once the moves finish.
                    e.Cancel = true;
                    try
                    {
                        await TaskServices.RunTask(callingFunctionName, () =>
                        {
                            Tester.WrapAroundJoyStick(() =>
                            {
                                if (haveToUnspread)
                                    PerformUnspread(haveToPark);

                                // Unspreading runs before parking, and PerformUnspread already
                                // lowers Z to the park height when both are chosen.
                                if (haveToPark)
                                    Tester.PerformPark();
                            }, true, true, false);
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failed move is reported, but closing still goes ahead.
                        Utils.HandleException(ex);
                    }

                    _closingMovesDone = true;
                    Close();
                    return;
                }
                else
                {
                    // Cancelling the park dialog keeps the application open.
                    e.Cancel = true;
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            Utils.HandleException(ex);
        }

        Trace.WriteLine("Continue closing the system");

        try
        {
            // Take care of old windows that are still open
            TaskServices.PerformInvokeDispatcherAction(() =>
                                                       {
                                                           // call global helper for closing all child windows
                                                           CloseAllChildWindows();
                                                       }, nameof(MainWindow_Closing), true);

            // Cleanup runs in this order inside one try, so a failure stops the steps after it;
            // turning off the lights has its own try, so a failing light still lets devices be
            // released.
            Settings.Default.Save();

            LogErrorList();

            try
            {
                ILight[] lights = _cameraManagementService.GetAllLights().ToArray();
                if (lights != null) foreach (ILight light in lights) light.TurnOff();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            // Unsubscribing the static session event lets no further session-ending callback reach
            // this closing window.
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;

            DisposeDevices();

            _pluggableDeviceFactory?.Dispose();
            _pluggableDeviceFactory = null;
            _textualStateTimer?.Dispose();
            _textualStateTimer = null;
            _threadStatsLogger?.Dispose();
            Trace.Flush();
        }
        catch (Exception ex)
        {
            Utils.HandleException(ex);
        }
    }

    /// <summary>
    /// Reports the shutdown as an error, which logs it and shows it, then releases devices and
    /// flushes the trace directly from this handler.
    /// </summary>
    private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
    {
        Utils45.LogStartBackgroundTask();
        Utils.ReportError(new CondorSigmaException(
                                                   "Windows is shutting down and causing this application to shut down as well. " +
                                                   "When unattended, this may be caused by windows updates.\r\n" +
                                                   "Be aware that after running updates, SQL server sometimes does not start automatically!",
                                                   ApplicationErrors.WindowsIsShuttingDown));
        DisposeDevices();

        Trace.Flush();
    }


    /// <summary>
    /// Runs the tester setup on a modal wait window, then checks the camera mapping and shows any
    /// resolvable errors gathered during setup.
    /// </summary>
    private void SetupTester()
    {
        Trace.WriteLine(nameof(SetupTester));

        ShowRealTimeForceGraph();

        IPluggableDevice pluggableTester = Tester as IPluggableDevice;
        if (pluggableTester != null)
        {
            // Removing before adding keeps a single subscription if setup runs more than once.
            pluggableTester.SetupChanged -= PluggableTester_SetupChanged;
            pluggableTester.SetupChanged += PluggableTester_SetupChanged;
        }

        WindowModalPleaseWait windowModalPleaseWait;
        using (CancellationTokenSource cts = new())
        {
            windowModalPleaseWait = new WindowModalPleaseWait(this, CondorSigma.Resources.Please_wait_while_setting_up_the_Sigma, cts);
            // SetupSigma receives the wait window as owner for its message boxes and the token of
            // this source for cancellation.
            windowModalPleaseWait.doAction(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Setting up tester");
                try
                {
                    SetupSigma(windowModalPleaseWait, cts.Token, pluggableTester);
                    Utils.ReportProgress("Setup complete");
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }

        // The tester's camera-to-stage mapping is read by its setup.
        if (Tester is CoreCondorSigma.CoreCondorSigma sigma)
            ExecuteContinueOnException(() => CheckCameraMapping(sigma));

        // With no tester the comparison is false, so the resolve dialog is not shown.
        if (Tester?.MinimizeMessageBoxes == false && ResolvableErrors.Count > 0)
        {
            WindowResolveErrors windowResolveErrors = new(this, ResolvableErrors);
            windowResolveErrors.ShowDialog();
        }
    }

    /// <summary>
    /// Performs tester setup with the joystick wrapped around all of it. Each stage has its own
    /// catch, so a failing device setup, position read or peripheral initialisation does not skip
    /// the later stages. The order is device setup, initial positions, IO rules, peripherals,
    /// tester initialisation, focus tester, sanity check and lockdown.
    /// </summary>
    private void SetupSigma(Window owner, CancellationToken cancellationToken, IPluggableDevice pluggableTester)
    {
        // Removing before adding keeps a single subscription if setup runs again.
        Tester.ActiveSensorAssemblyChanged -= Tester_ActiveSensorAssemblyChanged;
        Tester.ActiveSensorAssemblyChanged += Tester_ActiveSensorAssemblyChanged;

        Tester.WrapAroundJoyStick(() =>
        {
            try
            {
                if (pluggableTester != null)
                    try
                    {
                        // No plug event has reported the device at this point (the factory calls
                        // Setup with true itself on a plug event), so the tester picks its channel.
                        pluggableTester.Setup(cancellationToken, false);

                        DoSensorSetup();

                        Tester.EnableExternalTouchdownIfConfigured();
                    }
                    catch (SerialPortException serialPortException)
                    {
                        // A serial port failure is read as an unpowered tester: the operator is
                        // told to power it up, and an expected no-tester exception is reported.
                        Utils.MessageBoxImpl.MessageBoxShow(owner, CondorSigma.Resources.Please_power_up_the_sigma_retry, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        Utils.HandleExpectedException(new NoTesterConnectedException("Please power-up the WELRORA Condor Sigma Bond Tester", serialPortException), true);
                    }
                    catch (System.IO.IOException ex)
                    {
                        // An IO error here is reported like any other setup failure.
                        Utils.HandleException(ex);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }

                PCConfig pcConfig = MachineParameters?.Config;
                try
                {
                    pcConfig?.GetInitialAndUnloadPositionFromDatabase(Tester);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                RemoveIoConnectionRulesOfDisabledModules();

                try
                {
                    if (Peripherals != null)
                    {
                        // Distinct drops repeated references, so each peripheral is initialised
                        // and subscribed once.
                        List<IPeripheral> initializablePeripherals = Peripherals.Distinct().ToList();
                        InitializePeripherals(initializablePeripherals, cancellationToken);
                        SubscribeToSaveConfigurationRequested(initializablePeripherals);
                        SubscribeToEquipmentStatusChanges(initializablePeripherals);
                    }

                    // In the same try as the peripheral steps, so a failing peripheral
                    // initialisation skips this call; the next stage still runs.
                    Tester.InitializeAfterInjection(this, false, cancellationToken);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                try
                {
                    Tester.InitializeAfterInitializationOfPeripherals(this, cancellationToken);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                try
                {
                    FocusAlgorithmTester?.InjectDependencies(Tester);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                SanityCheck();

                ILockdown lockdown = Tester.Lockdown;

                // The due-date popup and the expired-period error are independent; both depend on
                // the lockdown's own flags.
                if (lockdown != null)
                {
                    if (lockdown.IndicateDueDateWithPopupEachTimePCStarts) lockdown.ShowMessageBox(this, false);

                    if (lockdown.HasExpired && lockdown.NagAddError)
                        Utils.ReportError(new EvaluationPeriodExpiredException(lockdown.LockdownMessage));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }, true, true, false);

        // The standby state is set on a background task after setup and is not awaited; a later
        // login sets the engineering or display-only state.
        Task.Run(() =>
        {
            Utils45.LogStartBackgroundTask(this, "Set SystemState");
            // Startup screen has appeared. Another value is set when a user logs in.
            try
            {
                Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.NotLoggedIn);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        });
    }

    /// <summary>
    /// Forwards plug-in changes of the tester device to TesterPluggInChanged; any failure is
    /// reported through the common error path.
    /// </summary>
    private void PluggableTester_SetupChanged(object sender, PluggableDeviceSetupChanged e)
    {
        Utils45.LogStartBackgroundTask();
        try
        {
            TesterPluggInChanged(e.Setup);
        }
        catch (Exception ex)
        {
            Utils.HandleException(ex);
        }
    }

    #endregion
}
