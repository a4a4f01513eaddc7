/*
 * Provides the static steps that drive an automation run on a tester: a modal camera-settings
 * dialog for an entry, running actions as named background tasks with joystick buttons disabled,
 * the main run loop, and the closing and creation of samples and stopping a run.
 * RunAutomationAsync wraps PerformRunAutomationAsync, which records the tester's start status,
 * executes the automation once or repeatedly in continuous mode, then restores that status and
 * unloads through a remote online when one is configured. Three static fields hold shared state.
 * The prefilled form values are emptied at the start of each run. The start-status flag pairs
 * RememberStartStatus with at most one RestoreStartStatus. The unloading flag makes StopAutomation
 * return at once while the end-of-run unload is under way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AutomationModel.Entries;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.CondorSigma;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.AutogradingSettings;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Services
{
    public static class AutomationServices
    {
        /// <summary>
        /// Maps a form number to the prefilled values for that form. SetPrefilledFormValues stores
        /// a dictionary, and GetPrefilledFormValues creates an empty one on first use.
        /// PerformRunAutomationAsync clears the whole map at the start of every run, so values from
        /// one run never prefill forms in the next.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<int, int>> PrefilledFormValuesPerForm = new Dictionary<int, Dictionary<int, int>>();

        /// <summary>
        /// Set only while the finally block of PerformRunAutomationAsync unloads the substrate and
        /// reports to the remote online. While it is true, StopAutomation returns a completed task
        /// and does nothing. It is reset in a finally, so a failing unload cannot leave it set.
        /// </summary>
        private static bool _isUnloading;

        /// <summary>
        /// Set by RememberStartStatus and cleared by RestoreStartStatus. When the status is
        /// restored both at the end of a run and from StopAutomation, only the first call acts; the
        /// later one returns early.
        /// </summary>
        private static bool _startStatusStored;

        /// <summary>
        /// Shows a modal dialog for the camera at the entry's position and stores the exposure,
        /// image format and focus area the user leaves behind back into the entry. The work runs as
        /// a named task with joystick buttons disabled.
        /// </summary>
        public static Task CameraSettings(ITester tester, CameraSettingsEntry entry, Window parentWindow,
            string functionName, CancellationToken cancellationToken)
        {
            Action action = () =>
            {
                // Remembered so the stage can be moved back after the dialog, once it has been
                // moved to the camera position.
                var cameraPositionBefore = tester.CurrentStagePosition;

                var cameraApi = tester.CameraFromStagePosition(entry.CameraPosition);
                // When no camera belongs to the entry's position, no dialog is shown and the stage
                // is not moved.
                if (cameraApi == null) return;

                // The entry's exposure is applied only when the stage has to move. When the stage
                // is already at the camera position, the camera keeps the exposure it currently
                // has, and the dialog starts from that.
                if (tester.CurrentStagePosition != entry.CameraPosition)
                {
                    var message = $"Applying current exposure settings from camera setting to camera with serial number: {cameraApi.GetSerialNumber()}";
                    cameraApi.ApplyCameraExposure(entry.CameraExposure, message);
                    tester.ToStagePosition(entry.CameraPosition);
                }

                // The dialog's controls are built and shown inside this block, which is handed to
                // WpfControlExtensions.Invoke. All results are written to the entry inside it,
                // after ShowDialog returns.
                WpfControlExtensions.Invoke((Action)(() =>
                {
                    try
                    {
                        // Two columns: column 0 takes the remaining width for the live preview,
                        // and column 1 is fixed at 164 units for the settings panel.
                        var grid = new Grid
                        {
                            Height = 700.0
                        };
                        grid.ColumnDefinitions.Add(new ColumnDefinition());
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(164) });
                        grid.Height = 700.0;

                        var viewModelCameraPreview =
                            CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(cameraApi, null,
                                tester.CameraFocusService);

                        var uiElementCameraPreview = cameraApi.GetUiElementCameraPreview(tester.CameraFocusService);

                        // The preview is started before it is placed in the layout.
                        // CloseCameraPreviewView ends it after the dialog closes, but only when
                        // nothing before that point throws.
                        viewModelCameraPreview.StartCamera();

                        var cameraView = new Viewbox
                        {
                            Margin = new Thickness(3),
                            Child = uiElementCameraPreview
                        };
                        cameraView.SetValue(Grid.ColumnProperty, 0);
                        grid.Children.Add(cameraView);

                        var panel = new StackPanel
                        {
                            Orientation = Orientation.Vertical
                        };
                        panel.SetValue(Grid.ColumnProperty, 1);

                        var uiElementExposureLightsResolution = cameraApi.GetUiElementExposureLightsResolution();

                        var viewModelCameraImageBrightness = new ViewModelCameraImageBrightness(cameraApi);
                        var uiElementBrightness = new UserControlCameraImageBrightness
                        {
                            DataContext = viewModelCameraImageBrightness
                        };

                        // The drawing tools start in area selection. A focus area already stored
                        // in the entry is copied in, so the user edits it rather than drawing from
                        // scratch. When the stored area is null, the view model keeps its own
                        // default.
                        var viewModelDrawingTools = new ViewModelDrawingTools(DrawingTool.DrawingAreaSelection, false, true);

                        if (entry.FocusFindingModel.FocusArea != null)
                        {
                            viewModelDrawingTools.FocusArea = entry.FocusFindingModel.FocusArea;
                        }

                        viewModelDrawingTools.SetCameraPreview(viewModelCameraPreview);
                        viewModelDrawingTools.DrawingTool = DrawingTool.DrawingAreaSelectionMove;

                        // Keeps the entry's focus area in step with every change made while the
                        // dialog is open. The Closing handler below removes it, so the view model
                        // no longer updates this entry once the window closes.
                        EventHandler actionOnFocusAreaChanged = delegate
                        {
                            entry.FocusFindingModel.FocusArea = viewModelDrawingTools.FocusArea;
                        };
                        viewModelDrawingTools.AddOnFocusAreaChangedHandler(actionOnFocusAreaChanged);

                        var uiElementDrawingTools = new UserControlDrawingTools
                        {
                            DataContext = viewModelDrawingTools
                        };

                        var viewModelCameraImageFormat =
                            new ViewModelCameraImageFormat(viewModelCameraPreview, viewModelDrawingTools);
                        var uiElementImageSettings = new UserControlCameraImageFormat
                        {
                            DataContext = viewModelCameraImageFormat
                        };

                        // Some cameras return no exposure, lights and resolution control, and then
                        // it is left out. The panel order is: that control (when present),
                        // brightness, image format, and drawing tools.
                        if (uiElementExposureLightsResolution != null)
                            panel.Children.Add(uiElementExposureLightsResolution);

                        panel.Children.Add(uiElementBrightness);
                        panel.Children.Add(uiElementImageSettings);
                        panel.Children.Add(uiElementDrawingTools);
                        grid.Children.Add(panel);
                        var window = Utils.GetSimpleWindowClose("Camera parameters for camera entry", grid, UtilsParentWindowTracking.GetCurrentParent());
                        CancelEventHandler actionOnClosing = delegate (object o, CancelEventArgs args)
                        {
                            viewModelDrawingTools.RemoveOnFocusAreaChangedHandler(actionOnFocusAreaChanged);
                        };
                        window.Closing += actionOnClosing;
                        window.Height = 800.0;
                        window.Width = 1300;
                        window.ResizeMode = ResizeMode.NoResize;
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // Blocks until the user closes the window. The Closing handler has already
                        // detached the focus-area handler by the time the values below are read.
                        window.ShowDialog();

                        // Reads the values back from the camera itself, so the entry gets whatever
                        // exposure and image format the user left active. The focus area is
                        // assigned once more so its final value is kept, even though the change
                        // handler is gone.
                        entry.CameraExposure = cameraApi.GetExposureParameters();
                        entry.FocusFindingModel.ImageFormat = cameraApi.GetImageFormat();

                        entry.FocusFindingModel.FocusArea = viewModelDrawingTools.FocusArea;
                        CameraViewModelAndViewRegistration.CloseCameraPreviewView(cameraApi);
                    }
                    catch (Exception e)
                    {
                        // Errors from building or showing the dialog are handled here and not
                        // rethrown, so the stage-return step after this block still runs.
                        Utils.HandleException(e);
                    }
                        
                }));

                // Moves the stage back only when the steps above left it somewhere other than
                // where it started.
                if (cameraPositionBefore != tester.CurrentStagePosition)
                {
                    tester.ToStagePosition(cameraPositionBefore);
                }
            };
            return WrapAroundRunningAutomationWithJoysticksDisabled(tester, functionName, cancellationToken, action);
        }

        /// <summary>
        /// Starts the action as a task named after functionName. Inside, the joystick buttons stay
        /// disabled while tester.PerformAutomationAction runs the action, with the flag set to true
        /// and the caller's cancellation token.
        /// </summary>
        public static Task WrapAroundRunningAutomationWithJoysticksDisabled(
            ITester tester, string functionName, CancellationToken cancellationToken, Action action)
        {
            return TaskServices.RunTask(functionName, () =>
            {
                var joystickButtonFuctionalityHandler = tester.GetJoystickButtonFuctionalityHandler();
                joystickButtonFuctionalityHandler.WrapAroundJoysticksButtonsDisabledForTestScreen(
                    () => { tester.PerformAutomationAction(action, true, cancellationToken); });
            });
        }
        /// <summary>
        /// Async counterpart of the wrapper above. The returned task completes only after the task
        /// returned by the action completes, because the joystick wrapper awaits
        /// PerformAutomationActionAsync.
        /// </summary>
        public static Task WrapAroundRunningAutomationWithJoysticksDisabledAsync(
            ITester tester, string functionName, CancellationToken cancellationToken, Func<Task> action)
        {
            return TaskServices.RunTaskAsync(functionName, async () =>
            {
                var joystickButtonFuctionalityHandler = tester.GetJoystickButtonFuctionalityHandler();
                await joystickButtonFuctionalityHandler
                    .WrapAroundJoysticksButtonsDisabledForTestScreenAsync(() =>
                        tester.PerformAutomationActionAsync(action, true, cancellationToken)).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Runs the automation container once. When the run settings carry a remote online that is
        /// also an IRemoteHost, it reports start and completion to it; otherwise remoteHost is null
        /// and nothing is reported.
        /// </summary>
        private static async Task ExecuteAutomationAsync(IndexedAutomationEntryContainer automation, ITester tester,
            RunSettings runsettings)
        {
            var remoteHostParameters = runsettings.RemoteHostParameters;
            var remoteHost = remoteHostParameters?.RemoteOnline as IRemoteHost;

            try
            {
                remoteHost?.ReportProcessStarted();
                ConfiguredTaskAwaitable task = automation.ExecuteAsync(false, false).ConfigureAwait(false);
                await task;
                // no need to complete the command. This method is invoked from within NextDevice/StartProcessing and is handled there
                remoteHost?.ReportProcessingCompleted();
            }
            catch (SubstrateLoadingException e) when (e.DoNotUnloadAutomatically)
            {
                // Both catch clauses mark the run as failed and switch off continuous mode, report
                // the stop to the remote host, and rethrow. The rethrow ends the loop in
                // PerformRunAutomationAsync, and its catch and finally then see ErrorOccurred set.
                runsettings.ErrorOccurred = true;
                runsettings.IsContinuous = false;
                Utils.HandleException(e, false);
                remoteHost?.ReportProcessingStopped(); //Needed to ensure that the next substrate already starts while the unmount has put this one aside
                throw e;
            }
            catch (Exception e)
            {
                runsettings.ErrorOccurred = true;
                runsettings.IsContinuous = false;
                Utils.HandleException(e, false);
                remoteHost?.ReportProcessingStopped(); //Needed to ensure that the next substrate already starts while the unmount has put this one aside
                throw e;
            }
        }

        /// <summary>
        /// Records the tester's lower limit and spread state into the run settings, then clears the
        /// lower limit so the run starts without one. Spread is recorded as false when there is no
        /// measurement unit.
        /// </summary>
        private static void RememberStartStatus(ITester tester, RunSettings runSettings)
        {
            runSettings.LowerLimitBeforeRun = tester.GetLowerLimit();
            tester.ClearLowerLimit();
            if (tester.MeasurementUnit != null)
            {
                runSettings.Spread = tester.MeasurementUnit.InBetween2Sensors;
            }
            else
            {
                runSettings.Spread = false;
            }
            _startStatusStored = true;
        }

        /// <summary>
        /// Undoes RememberStartStatus once. Lower limit: when none was recorded but one is now set,
        /// it is cleared; when one was recorded, it is set back. For example, recorded null and
        /// current 5 gives no limit, while recorded 3 sets the limit back to 3.
        /// </summary>
        private static void RestoreStartStatus(ITester tester, RunSettings runSettings)
        {
            if (!_startStatusStored)
            {
                return;
            }
            if (!runSettings.LowerLimitBeforeRun.HasValue && tester.GetLowerLimit().HasValue)
            {
                tester.ClearLowerLimit();
            }
            if (runSettings.LowerLimitBeforeRun.HasValue)
            {
                tester.SetLowerlimit(runSettings.LowerLimitBeforeRun.Value);
            }

            // Spread is restored only away from the tool position. With no measurement unit, the
            // left side is null and so always differs from the recorded bool. Spread or UnSpread
            // is then called according to the recorded value.
            if (tester.CurrentStagePosition != StagePosition.Tool)
            {
                if (tester.MeasurementUnit?.InBetween2Sensors != runSettings.Spread)
                {
                    if (runSettings.Spread)
                    {
                        TesterServices.Spread(tester, runSettings);
                    }
                    else
                    {
                        TesterServices.UnSpread(tester, runSettings);
                    }
                }
            }
            // Cleared so that any further restore does nothing until the next RememberStartStatus.
            _startStatusStored = false;
        }

        /// <summary>
        /// The run itself. It switches the light curtain on, records the start status, and prepares
        /// the tester, then executes the automation once or, in continuous mode, until cancelled.
        /// The finally block always resets the status message and traces counts. It restores the
        /// start status and unloads only when no abort is in progress. Thread and camera-subscriber
        /// counts are traced before and after so the two can be compared.
        /// </summary>
        public static async Task PerformRunAutomationAsync(ITester tester, IndexedAutomationEntryContainer indexedAutomation, 
            string automationName, RunSettings runsettings, bool skipTestMode, CancellationToken cancellationToken)
        {
            tester.LightCurtain?.TurnOn();
            RememberStartStatus(tester, runsettings);

            var cameras = tester?.CameraManagementService?.GetOpenedCameras();
            Trace.WriteLine($"Before run: current number of threads: {Process.GetCurrentProcess()?.Threads?.Count}'.");
            if (cameras != null)
            {
                foreach (var camera in cameras)
                {
                    Trace.WriteLine($"Before run: current number of subscribers ({camera.GetSerialNumber()}): '{camera?.GetNumberOfNewImageSubscribers()}'.");
                }
            }
            try
            {
                var baseControlForStatisticsOutput = runsettings.BaseControl;
                // Each run starts with empty statistics and no prefilled form values.
                baseControlForStatisticsOutput?.ResetRunStatistics();
                ResetPrefilledFormValues();

                runsettings.RunAutomationMessage = "Running automation '" + automationName + "'";
                runsettings.CancellationToken = cancellationToken;
                tester.EnableCalibrationMode(false, true);
                tester.ApplySensorFilter(false);
                // Moves to the tool position first, from the current position at the safe Z
                // height, unless test mode is skipped or the tester is already there.
                if (!skipTestMode && !tester.IsAtToolPosition)
                {
                    tester.ToStagePosition(tester.GetPosition(), StagePosition.Tool, runsettings.SafeZHeight);
                }

                runsettings.SkipTestMode = skipTestMode;
                runsettings.RunAutomationMessage = $"Run continuously = {runsettings.IsContinuous}, skip tests = {skipTestMode}";
                // runCounter counts executions within this call only. The total shown comes from
                // RunAutomationStorage.RunNr.
                var runCounter = 0;
                // Always executes at least once. With IsContinuous false it stops after one
                // execution. Otherwise it pauses if a pause was requested, resets statistics, and
                // repeats until CancelAutomation returns true. Cancellation is checked both right
                // after an execution and in the loop condition.
                do
                {
                    runsettings.RunAutomationMessage =
                        $"Running automation for the {++runCounter}-th time. Total runs: {runsettings.RunAutomationStorage.RunNr}";

                    await ExecuteAutomationAsync(indexedAutomation, tester, runsettings).ConfigureAwait(false);
                    if (!runsettings.IsContinuous || runsettings.CancelAutomation())
                        break;

                    indexedAutomation.PauseIfRequested();

                    runsettings.BaseControl?.ResetRunStatistics();
                } while (!runsettings.CancelAutomation());
            }
            catch (Exception)
            {
                // Marks the run as failed so the finally block reports stopped rather than
                // completed to a remote host; the exception is then rethrown unchanged.
                runsettings.ErrorOccurred = true;
                throw;
            }
            finally
            {
                // Runs after success, failure or cancellation.
                runsettings.RunAutomationMessage = "Automation '" + automationName + "' ended";
                Utils.ReportProgress(runsettings.RunAutomationMessage);
                // When an abort is in progress, restoring and unloading are skipped; only the
                // message and the after-run traces remain.
                if (!tester.AbortInProgress)
                {
                    RestoreStartStatus(tester, runsettings);
                    try
                    {
                        var remoteHostParameters = runsettings.RemoteHostParameters;
                        // Only with a remote online configured. An IRemoteHost unloads only when
                        // it asks for automatic unloading, and then gets stopped or completed
                        // depending on ErrorOccurred. Any other remote online always unloads and
                        // gets no report.
                        if (remoteHostParameters?.RemoteOnline is IRemoteOnline remoteOnline)
                        {
                            // Set for the whole unload and report step, so a StopAutomation issued
                            // meanwhile returns at once.
                            _isUnloading = true;
                            if (remoteOnline is IRemoteHost remoteHost)
                            {
                                if (remoteHost.WhenProcessFinishedUnloadAutomatically)
                                {
                                    tester.UnloadSubstrate(false, false);
                                }
                                if (runsettings.ErrorOccurred)
                                {
                                    remoteHost.ReportProcessingStopped(); //needed to unblock the controlling application
                                }
                                else
                                {
                                    remoteHost.ReportProcessingCompleted();
                                }
                            }
                            else
                            {
                                tester.UnloadSubstrate(false, false);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Unload and report failures are handled here and not rethrown, so an
                        // exception from the run itself still propagates out of the outer finally.
                        Utils.HandleException(e, false);
                    }
                    finally
                    {
                        _isUnloading = false;
                    }
                }
                Trace.WriteLine($"After run: current number of threads: {Process.GetCurrentProcess()?.Threads?.Count}'.");
                if (cameras != null)
                {
                    foreach (var camera in cameras)
                    {
                        Trace.WriteLine($"After run, current number of subscribers ({camera.GetSerialNumber()}): '{camera?.GetNumberOfNewImageSubscribers()}'.");
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point for a run. It stores the cancellation token in the run settings, then
        /// runs PerformRunAutomationAsync inside the async joystick wrapper. The task is named
        /// after the calling function, and functionName is used only for the background-task log
        /// line.
        /// </summary>
        public static Task RunAutomationAsync(ITester tester, IndexedAutomationEntryContainer indexedAutomation,
            string automationName, RunSettings runSettings, string functionName, bool skipTestMode, CancellationToken cancellationToken)
        {
            runSettings.CancellationToken = cancellationToken;

            return WrapAroundRunningAutomationWithJoysticksDisabledAsync(tester,
                Utils45.GetNameOfCallingFunction(),
                cancellationToken, async () =>
                {
                    Utils45.LogStartBackgroundTask(functionName, nameof(RunAutomationAsync));

                    await PerformRunAutomationAsync(tester, indexedAutomation, automationName, runSettings, skipTestMode, cancellationToken)
                        .ConfigureAwait(false);
                });
        }

        /// <summary>
        /// Moves temporary before-test pictures to their final names. For each sample, it lists
        /// files in PicturePath that match the temporary pattern and reads the measurement number
        /// from the file name. When that number is above 0 and BaseControl gives a non-empty target
        /// name, it copies the file over any existing one and deletes the temporary file. Returns
        /// true if at least one file was moved, and false for an empty list.
        /// </summary>
        private static bool CopyPicturesBeforeTestDuringClose(List<int> sampleNumbers, RunSettings runsettings)
        {
            var result = false;
            foreach (var sampleNumber in sampleNumbers)
            {
                string pattern = BaseMeasurement.MeasurementPicturesPatternForTemporaryFiles(sampleNumber, runsettings.MeasurementPictureExtension);
                string[] files = Directory.GetFiles(runsettings.PicturePath, pattern);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        var measurementInfoString = Path.GetFileNameWithoutExtension(file);
                        if (measurementInfoString != null)
                        {
                            var subsequentMeasurementNr = BaseMeasurement.MeasurementNrFromTempFileName(measurementInfoString);
                            if (subsequentMeasurementNr > 0)
                            {
                                var fileName = runsettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(sampleNumber, subsequentMeasurementNr);

                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    File.Copy(file, fileName, true);
                                    File.Delete(file);
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Closes a sample in this order: pictures, auto grading of each sample number, then either
        /// the grading overview or a grading run, closing the samples on screen, the fixed-size
        /// check, and finally clearing the sample numbers. A null definition returns without doing
        /// anything.
        /// </summary>
        public static async Task CloseSampleAsync(
            SampleDefinition closeDefinition,
            RunSettings runSettings,
            ITester tester,
            int? automationNr,
            bool allSamplesForDefinition
            )
        {
            if (closeDefinition == null) return;

            var sampleNr = closeDefinition.GetCurrentSampleNr();
            closeDefinition.CurrentSequenceNrForSampleNr(sampleNr);
            if (closeDefinition.PerformPictureRunWhenClosed)
            {
                bool pictureRunDone = false;
                //PictureRunSettings could be null when closing the last sample of the last HOPP.
                if (closeDefinition.PictureRunSettings != null && closeDefinition.PictureRunSettings.PictureBeforeTest)
                {
                    // Before-test pictures are moved either for every sample number in the
                    // definition or for the current one only.
                    if (allSamplesForDefinition)
                    {
                        pictureRunDone = CopyPicturesBeforeTestDuringClose(closeDefinition.GetSampleNumbers(), runSettings);
                    }
                    else
                    {
                        pictureRunDone = CopyPicturesBeforeTestDuringClose(new List<int> { closeDefinition.GetCurrentSampleNr() }, runSettings);
                    }
                }
                //PictureRunSettings could be null when closing the last sample of the last HOPP.
                if (closeDefinition.PictureRunSettings == null || closeDefinition.PictureRunSettings.PictureAfterTest)
                {
                    // After-test pictures are taken when there are no picture run settings or when
                    // they ask for after-test pictures. The work runs inside the tester's
                    // machine-busy wrapper.
                    await runSettings.Tester.WrapAroundMachineBusyAsync(async () =>
                    {
                        // Without a configured camera position, the tester's default position for
                        // pictures is used. It is stored back into the run settings, so later
                        // closes in the same run use it too.
                        if (runSettings.CameraPosition == StagePosition.NotSet)
                        {
                            runSettings.CameraPosition = runSettings.Tester.StagePositionForPicturesAfterMeasurement;
                            runSettings.LogAutomationMessage = "No camera settings defined. Picture run will be performed with default settings.";
                        }
                        var cameraApi = runSettings.Tester.CameraFromStagePosition(runSettings.CameraPosition);
                        // With no camera at that position, no pictures are taken, but
                        // pictureRunDone is still set below, so the screen update runs anyway.
                        if (cameraApi != null)
                        {
                            if (runSettings.CameraExposure != null)
                            {
                                runSettings.Tester.ApplyCameraParameters(cameraApi, runSettings.CameraExposure, null, null);
                            }
                            var sampleNumbers = closeDefinition.GetSampleNumbers();
                            foreach (var sampleNumaber in sampleNumbers)
                            {
                                // Takes pictures for every sample number in the definition, even
                                // when only the current sample is being closed. Methods with auto
                                // grading enabled use the auto-grading picture run with its
                                // autofocus and start and end offsets; all others use the regular
                                // picture run with the focus model and safe Z height.
                                if (closeDefinition.Method is IMethodWithAutoGrading methodWithAutograding && 
                                    methodWithAutograding.AutoGradingSettings != null && 
                                    methodWithAutograding.AutoGradingSettings.EnableAutograding)
                                {
                                    await runSettings.BaseControl.PerformAutoGradingPictureRunAsync(
                                            sampleNumaber,
                                            runSettings.CameraPosition,
                                            methodWithAutograding.AutoGradingSettings.Autofocus,
                                            methodWithAutograding.AutoGradingSettings.StartPicOffset,
                                            methodWithAutograding.AutoGradingSettings.EndPicOffset)
                                        .ConfigureAwait(false);
                                }
                                else
                                {
                                    await runSettings.BaseControl
                                        .PictureRunAsync(sampleNumaber, runSettings.CameraPosition, runSettings.CameraFocusFindingModel, runSettings.SafeZHeight)
                                        .ConfigureAwait(false);
                                }
                            }
                        }
                    }).ConfigureAwait(false);
                    pictureRunDone = true;
                }                
                // Refreshes the displayed pictures for the same samples that are being closed.
                if (pictureRunDone)
                {
                    if (allSamplesForDefinition)
                    {
                        foreach (var sampleNumaber in closeDefinition.GetSampleNumbers())
                        {
                            runSettings.BaseControl.UpdatePicturesOnScreen(sampleNumaber);
                        }
                    }
                    else
                    {
                        runSettings.BaseControl.UpdatePicturesOnScreen(closeDefinition.GetCurrentSampleNr());
                    }
                }
            }

            // Auto grading runs for every sample number in the definition, whatever
            // allSamplesForDefinition says and whether or not pictures were taken.
            if (closeDefinition.CountSampleNumbers() > 0)
            {
                foreach (int sampleNumber in closeDefinition.GetSampleNumbers())
                {
                    runSettings.BaseControl.ExecuteAutoGrading(sampleNumber);
                }
            }

            var gradingSettings = closeDefinition.GradingRunForAutomation;
            // The grading overview takes precedence over a grading run and is shown only when the
            // definition is not offline. A full automation run passes the automation number and
            // the run number; otherwise both are null.
            if (closeDefinition.ShowGradingOverViewWhenClosed)
            {
                if (!closeDefinition.Offline)
                {
                    if (closeDefinition.FullAutomationRun)
                    {
                        runSettings.BaseControl.PerformGradingOverview(automationNr, runSettings.RunAutomationStorage.RunNr);
                    }
                    else
                    {
                        runSettings.BaseControl.PerformGradingOverview(null, null);
                    }
                }
            }
            else if (closeDefinition.PerformAutoGradingWhenClosed && gradingSettings != null)
            {
                // Moves to the grading position only when a tester is given and it is not already
                // there. CloseSampleWhenReady is switched off, and the safe Z height is copied
                // from the run settings before grading.
                if (tester != null && tester.CurrentStagePosition != gradingSettings.GradingRunStagePosition)
                {
                    tester.ToStagePosition(gradingSettings.GradingRunStagePosition);
                }
                gradingSettings.CloseSampleWhenReady = false;
                gradingSettings.SafeZHeight = runSettings.SafeZHeight;
                runSettings.Tester.WrapAroundMachineBusy(() =>
                {
                    if (allSamplesForDefinition)
                    {
                        foreach (var sampleNumaber in closeDefinition.GetSampleNumbers())
                        {
                            runSettings.BaseControl.PerformGradingRun(sampleNumaber, gradingSettings);
                        }
                    }
                    else
                    {
                        runSettings.BaseControl.PerformGradingRun(closeDefinition.GetCurrentSampleNr(), gradingSettings);
                    }
                });
            }
            // Samples are closed on screen only when there are some and the definition is not
            // offline.
            if (closeDefinition.CountSampleNumbers() > 0 && !closeDefinition.Offline)
            {
                if (allSamplesForDefinition)
                {
                    foreach (var sampleNumaber in closeDefinition.GetSampleNumbers())
                        runSettings.BaseControl.CloseCurrentSample(sampleNumaber);
                }
                else
                {
                    runSettings.BaseControl.CloseCurrentSample(closeDefinition.GetCurrentSampleNr());
                }
            }

            // For methods with a fixed sample size, closing with fewer measurements than required
            // throws. For example, SampleSize 5 with a current sequence number of 3 throws. The
            // throw comes after the on-screen close but before the sample numbers are cleared, so
            // the definition keeps them.
            if (closeDefinition.Method.FixedSampleSize && closeDefinition.SampleSize > 0 && closeDefinition.CurrentSequenceNrForSampleNr(closeDefinition.GetCurrentSampleNr()) < closeDefinition.SampleSize)
            {
                throw new RunAutomationException($"Method '{closeDefinition.Method.Name}' uses a fixed sample size of {closeDefinition.SampleSize}. Only {closeDefinition.CurrentSequenceNrForSampleNr(closeDefinition.GetCurrentSampleNr())} measurements are available while closing. Make sure that sufficient tests have been programmed.", AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet);
            }
            // Clears either every sample number or just the current one, matching what was closed
            // above.
            if (allSamplesForDefinition)
            {
                closeDefinition.ClearSampleNumbers();
            }
            else
            {
                closeDefinition.ClearCurrentSampleNr();
            }
        }

        /// <summary>
        /// Creates a sample through BaseControl and records its number in the definition. Without a
        /// form number, no extra values are passed. With a form, it passes the prefilled values
        /// (when PreFillForm is set), remote host field values, the field cache and the scanned
        /// text. A null result means no sample was created, and it throws.
        /// </summary>
        public static void NewSample(SampleDefinition sampleDefinition, RunSettings runSettings, int? locationX, int? locationY)
        {
            if (sampleDefinition == null) return;

            int? sampleNr;
            int s;
            if (sampleDefinition.FormNr == null)
            {
                sampleNr = runSettings.BaseControl.NewCurrentSample(sampleDefinition.Method, sampleDefinition.FormNr,
                    sampleDefinition.SampleDefinitionInformation, null, null, null, null);
            }
            else
            {
                //If no form was opened previously, the prefilled value is not defined. GetPregilledFormValues will also return a new dictionary.
                var defaultPrefillValuesOnForm = sampleDefinition.PreFillForm ? GetPrefilledFormValues(sampleDefinition.FormNr.Value) : null;
                //Addded to facilitate the remote host interface. The remote host can pass values of the current substrate to a defined Field in the sample form.
                IDictionary<string, string> remoteHostValues = null;
                // Remote host field values are collected only when a remote online is configured
                // and a mapping service is set. Each key-value pair is traced.
                if (runSettings.RemoteHostParameters?.RemoteOnline != null)
                {
                    IMapVariableNameToFieldNameServiceUI mappingService = runSettings.MappingVariableNameToFieldNameServiceUI;
                    if (mappingService != null)
                    {
                        remoteHostValues = mappingService.GetValuesForFieldNames();
                        if (remoteHostValues != null && remoteHostValues.Count > 0)
                        {
                            foreach (var keyValuePair in remoteHostValues)
                            {
                                Trace.WriteLine($"Remote host Online. Remote host field name '{keyValuePair.Key}' has value '{keyValuePair.Value}'.");
                            }
                        }
                    }
                }
                sampleNr = runSettings.BaseControl.NewCurrentSample(sampleDefinition.Method, sampleDefinition.FormNr,
                    sampleDefinition.SampleDefinitionInformation, remoteHostValues, defaultPrefillValuesOnForm,
                    runSettings.CacheForFieldItems, runSettings.ScannedTextResult);
            }
            if (sampleNr.HasValue)
            {
                s = sampleNr.Value;
                // When neither coordinate is given, the current sample number is cleared before
                // the new one is added. When a location is given, the new number is added
                // alongside it.
                if (!locationX.HasValue && !locationY.HasValue)
                {
                    sampleDefinition.ClearCurrentSampleNr();
                }

                sampleDefinition.AddSampleNr(s, locationX, locationY);
                sampleDefinition.Method?.NewSampleStarted();
                Trace.WriteLine($"Count number of samples in the current sample definition: {sampleDefinition.CountSampleNumbers()}");
            }
            else
            {
                throw new RunAutomationException("No sample created. Form was canceled or incorrect input!", AutomationApplicationErrors.ErrorInFormFieldAndValues);
            }
        }

        /// <summary>
        /// Stops a running automation. It returns a completed task while the end-of-run unload is
        /// in progress. The message is logged on the caller's thread; the rest runs on a background
        /// task. Each stage is wrapped so later stages run even if an earlier one throws: stopping
        /// motion, cleanup and returning to the tool position, reporting to the remote host, and
        /// finally clearing the busy flags.
        /// </summary>
        public static Task StopAutomation(Automation automation, string message, string functionName)
        {
            if (_isUnloading)
            {
                return Task.CompletedTask;
            }

            var runSettings = automation?.GetActiveRunSettings();
            if (runSettings != null) runSettings.LogAutomationMessage = message;
            var tester = automation?.GetTester();
            bool motionStopped = false;
            return Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(functionName, nameof(StopAutomation));

                try
                {
                    // Only acts while an automation is marked running. motionStopped records that
                    // motion was stopped and an abort was issued here.
                    if (tester != null && tester.RunningAutomation)
                    {
                        tester.RunningAutomation = false;
#pragma warning disable CS0618
                        tester.StopMotion(); // Cancels wrap-around
#pragma warning restore CS0618
                        tester.Abort(false);
                        motionStopped = true;
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
                finally
                {
#pragma warning disable CA2219
#pragma warning disable 457
                    try
                    {
                        if (runSettings != null)
                        {
                            // Closes the fiducial monitor and image process windows and clears any
                            // pending user-action message.
                            runSettings.CleanupFiducialMonitorWindow();
                            runSettings.CleanupImageProcessWindow();
                            runSettings.UserActionRequiredMessage = null;
                        }
                        if (tester != null)
                        {
                            // When this call did not stop motion and no abort is running, the
                            // stage is moved to the tool position under the joystick wrapper and
                            // the start status is restored. Otherwise the tool stage position is
                            // set through TesterServices.
                            if (!motionStopped && !tester.AbortInProgress)
                            {
                                tester.WrapAroundJoyStick(() =>
                                {
                                    if (!tester.IsAtToolPosition)
                                    {
                                        //Stops this process when substrate is unloaded
                                        automation?.ToToolStagePosition(false);
                                    }
                                    RestoreStartStatus(tester, runSettings);
                                });
                            }
                            else
                            {
                                TesterServices.SetStagePosition(tester, runSettings, StagePosition.Tool);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e);
                    }
                    finally
                    {
                        try
                        {
                            //no need to complete the command. This method is invoked from within NextDevice/StartProcessing and is handled there
                            runSettings?.RemoteHost?.ReportProcessingStopped();
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e);
                        }
                        finally
                        {
                            if (tester != null)
                            {
                                // Always runs last, so the tester is left neither running nor busy
                                // even if cleanup or reporting failed.
                                tester.RunningAutomation = false;
                                tester.MachineBusy = false;
                            }
                        }
                    }
#pragma warning restore 457
#pragma warning restore CA2219
                }
            });
        }


        /// <summary>
        /// Stores the given dictionary for the form, replacing any earlier one. The dictionary
        /// itself is kept, not copied, so later changes by the caller are seen here.
        /// </summary>
        public static void SetPrefilledFormValues(int formNr, Dictionary<int, int> prefilledValues)
        {
            if (!PrefilledFormValuesPerForm.ContainsKey(formNr))
            {
                PrefilledFormValuesPerForm.Add(formNr, prefilledValues);
            }
            else
            {
                PrefilledFormValuesPerForm[formNr] = prefilledValues;
            }
        }

        /// <summary>
        /// Returns the stored dictionary for the form, creating and storing an empty one on first
        /// request. Callers get the same instance until the next run clears the map.
        /// </summary>
        private static Dictionary<int, int> GetPrefilledFormValues(int formNr)
        {
            if (!PrefilledFormValuesPerForm.ContainsKey(formNr))
            {
                PrefilledFormValuesPerForm[formNr] = new Dictionary<int, int>();
            }
            return PrefilledFormValuesPerForm[formNr];
        }

        /// <summary>
        /// Called at the start of each run from PerformRunAutomationAsync.
        /// </summary>
        private static void ResetPrefilledFormValues()
        {
            PrefilledFormValuesPerForm.Clear();
        }
    }
}
