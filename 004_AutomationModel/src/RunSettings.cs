/*
 * Holds the state one automation run shares across its steps: the tester, the remote host,
 * offsets, speeds, camera settings and the service UIs. Status text flows through a five-level
 * history, where each new RunAutomationMessage pushes the older texts down one level. The class
 * also opens and closes the fiducial monitor, the image processing monitor and the manual
 * correction window on the dispatcher. A close of the fiducial monitor runs 2000 ms late and is
 * dropped if the generation counter changed in the meantime. The constructor takes the one-shot
 * barcode from the static cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AutomationModel.Entries;
using AutomationModel.Matrices;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using WELRORA.AutoFocus.Models;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;
using Point = WELRORA.MoveApi.Position;
using ImageProcessingServiceUI = WELRORA.ImageProcessing.ServiceUI.IImageProcessingServiceUI;
using MapToFieldNamesServiceUI = WELRORA.MapToFieldNamesService.ServiceUI.IMapVariableNameToFieldNameServiceUI;
using SubstrateMapServiceUI = WELRORA.SubstrateMapService.ServiceUI.ISubstrateMapServiceUI;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
    public sealed class RunSettings :
        SimpleINotifyPropertyChangedImplementation,
        IDisposable
    {
        /// <summary>
        /// Starts true and is set false only while a TemporarilyDisableUseToolToCameraDifference
        /// wrapper is running.
        /// </summary>
        public bool UseToolToCameraDifference { get; private set; } = true;

        #region Fiducial monitor
        /// <summary>
        /// Set by the window's Closing handler so later ShowFiducialMonitor calls return early; the
        /// delayed close in CleanupFiducialMonitorWindow clears it again.
        /// </summary>
        bool doNotShowFiducialMonitor;
        bool doNotShowImageProcessingMonitor;

        Window fiducialMonitorWindow;
        /// <summary>
        /// The api and fiducial from the last ShowFiducialMonitor call are kept so
        /// WrapAroundFiducialMonitorNotShown can show the monitor again with them.
        /// </summary>
        IFiducialRecognitionApi currentFiducialAPI;
        Fiducial currentFiducial;

        WindowMonitorTestImageProcessing imageProcessingWindow;
        ViewModelTestImageProcessingManualCorrection vmTestImageProcessingManualCorrection;
        ViewWindowTestImageProcessingManualCorrection viewImageProcessingManualCorrection;

        /// <summary>
        /// Last non-null name given to ShowFiducialMonitor; a null name reuses it in the window
        /// title.
        /// </summary>
        string latestName;
        public bool ErrorOccurred;
        public bool StartedUnderRemoteControl;
        /// <summary>
        /// Tracks whether this class opened the image processing service's monitor, so the service
        /// is asked to open it only once until the delayed cleanup hides it.
        /// </summary>
        private bool imageprocessingmonitorshow = false;

        /// <summary>
        /// Used both as the delay before a close and as the minimum time the fiducial monitor stays
        /// visible in skip test mode.
        /// </summary>
        const int _fiducialMonitorDelay = 2000; // In milliseconds
        /// <summary>
        /// Generation counter: each cleanup captures the value, and its delayed close only runs if
        /// the value is still the same, so an increment in WrapAroundFiducialMonitorNotShown drops
        /// a pending close.
        /// </summary>
        int fiducialMonitorCleanupGeneration;

        public ITester Tester;
        public RemoteHostParameters RemoteHostParameters;
        // Current offset is needed for all automate functions -> autohook, hookcheck, makeheight, ... 
        public Point CurrentOffset;
        public AutoHookParameters ActiveAutohookParameters;
        public StagePosition CurrentStagePosition = StagePosition.Unknown;
        public StagePosition CameraPosition;
        public byte[] CameraExposure;
        public FocusFindingModel CameraFocusFindingModel;
        public bool AutoFocus { get; set; }
        public bool OverruleCameraFocusSettings { get; set; }
        public Velocity MaxSpeed;
        public Velocity LowSpeed;
        public double SafeZHeight;
        public string Remark;
        public string PicturePath;
        public bool SkipTestMode;
        public bool Spread;
        public double? LowerLimitBeforeRun;
        public double TimeToWaitBetweenTwoTests;
        public double LeadFrameCurrentIndexX;
        public Point LeadFrameStartPosition;
        public string MeasurementPictureExtension;
        private CancellationToken _cancellationToken = CancellationToken.None;
        private IRemoteHost _remoteHost;


        public IRemoteHost RemoteHost
        {
            get
            {
                // Cached once non-null; while RemoteOnline is null or not an IRemoteHost, the cast
                // is tried again on every read.
                return _remoteHost ?? (_remoteHost = RemoteHostParameters?.RemoteOnline as IRemoteHost);
            }
        }
        public User CurrentUser { get; set; }
        public RunStorage RunAutomationStorage { get; set; }

        /// <summary>
        /// Provide access to the image processing service
        /// It is used to show intermediate results on the image processing monitor
        /// </summary>
        public ImageProcessingServiceUI ImageProcessingService { get; set; }
        /// <summary>
        /// Provide access to the substrate map service
        /// It is used to match substrate map data into automation calls
        /// </summary>
        public SubstrateMapServiceUI SubstrateMapService { get; set; }

        /// <summary>
        /// Provide access to the secsgem service
        /// It's used to call out of secsgem
        /// </summary>
        public ISecsGemUsingFablinkServiceUI SecsGemUsingFablinkServiceUI { get; set; }

        /// <summary>
        /// Provide access to the mapping variable name to field name service
        /// It's used to call the mapping form the variable name by the udr to the field name by the automation
        /// </summary>
        public MapToFieldNamesServiceUI MappingVariableNameToFieldNameServiceUI { get; set; }
        #endregion

        /// <summary>
        /// The message properties form a chain in which RunAutomationMessage is the newest and
        /// RunAutomationMessage4 the oldest; text pushed out of level 4 is dropped.
        /// </summary>
        private string _runAutomationMessage4;
        public string RunAutomationMessage4
        {
            get
            {
                return _runAutomationMessage4;
            }

            set
            {
                if (_runAutomationMessage4 != value)
                {
                    _runAutomationMessage4 = value;
                    OnPropertyChanged("RunAutomationMessage4");
                }
            }
        }

        private JoystickEditMode _editMode;
        public JoystickEditMode EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    OnPropertyChanged("EditMode");
                }
            }
        }

        private string _runAutomationMessage3;
        public string RunAutomationMessage3
        {
            get
            {
                return _runAutomationMessage3;
            }
            set
            {
                if (_runAutomationMessage3 != value)
                {
                    // The old value moves down before the new one is stored, so every level passes
                    // its text on before it is overwritten.
                    RunAutomationMessage4 = _runAutomationMessage3;
                    _runAutomationMessage3 = value;
                    OnPropertyChanged("RunAutomationMessage3");
                }
            }
        }

        private string _runAutomationMessage2;
        public string RunAutomationMessage2
        {
            get
            {
                return _runAutomationMessage2;
            }
            set
            {
                if (_runAutomationMessage2 != value)
                {
                    RunAutomationMessage3 = _runAutomationMessage2;
                    _runAutomationMessage2 = value;
                    OnPropertyChanged("RunAutomationMessage2");
                }
            }
        }

        private string _runAutomationMessage1;
        public string RunAutomationMessage1
        {
            get
            {
                return _runAutomationMessage1;
            }
            set
            {
                if (_runAutomationMessage1 != value)
                {
                    RunAutomationMessage2 = _runAutomationMessage1;
                    _runAutomationMessage1 = value;
                    OnPropertyChanged("RunAutomationMessage1");
                }
            }
        }

        private string _runAutomationMessage;
        public string RunAutomationMessage
        {
            get
            {
                return _runAutomationMessage;
            }
            set
            {
                if (_runAutomationMessage != value)
                {
                    // Example: with current "B" and Message1 "A", setting "C" calls Message1 =
                    // "B", which first sets Message2 = "A"; the result is "C", "B", "A".
                    RunAutomationMessage1 = _runAutomationMessage;
                    _runAutomationMessage = value;
                    OnPropertyChanged("RunAutomationMessage");
                }
                // Logging sits outside the change check, so the same non-empty text set twice is
                // logged twice.
                if (!string.IsNullOrEmpty(value))
                {
                    AutomationLogging.LogAutomation("Run => " + value);
                }
            }
        }
        string _logAutomationMessage;
        public string LogAutomationMessage
        {
            get
            {
                return _logAutomationMessage;
            }
            set
            {
                if (_logAutomationMessage != value)
                {
                    _logAutomationMessage = value;
                    OnPropertyChanged("LogAutomationMessage");
                }
                // Logs every assignment, including null, empty and repeated values.
                AutomationLogging.LogAutomation("Log => " + value);
            }
        }

        string _userActionRequiredMessage;
        public string UserActionRequiredMessage
        {
            get
            {
                return _userActionRequiredMessage;
            }
            set
            {
                if (_userActionRequiredMessage != value)
                {
                    _userActionRequiredMessage = value;
                    OnPropertyChanged("UserActionRequiredMessage");
                }
                if (!string.IsNullOrEmpty(value))
                {
                    AutomationLogging.LogAutomation("Action => " + value);
                }
            }
        }
        SerializableFontSettings _userActionRequiredFontSettings;
        public SerializableFontSettings UserActionRequiredFontSettings
        {
            get
            {
                return _userActionRequiredFontSettings;
            }
            set
            {
                _userActionRequiredFontSettings = value;
                // Raises PropertyChanged on every set, even when the value is the same.
                OnPropertyChanged("UserActionRequiredFontSettings");
            }
        }

        bool _isContinuous;
        public bool IsContinuous
        {
            get
            {
                return _isContinuous;
            }
            set
            {
                if (_isContinuous != value)
                {
                    _isContinuous = value;
                    OnPropertyChanged("IsContinuous");
                }
            }
        }

        public IAutomationContainerControl BaseControl { get; set; }
        public CancellationToken CancellationToken
        {
            get
            {
                return _cancellationToken;
            }
            set
            {
                // Raises no PropertyChanged; CancelAutomation reads this token.
                if (_cancellationToken != value)
                {
                    _cancellationToken = value;
                }
            }
        }

        /// <summary>
        /// Filled by the constructor with the barcode that started the automation.
        /// </summary>
        public IDictionary<string, string> CacheForFieldItems { get; private set; }
        public IEvaluator Evaluator { get; set; }
        public string AdditionalInfoAdditionalInfoForMeasurement { get; set; }
        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

        string _scannedTextResult;
        public string ScannedTextResult
        {
            get
            {
                return _scannedTextResult;
            }
            set
            {
                if (_scannedTextResult != value)
                {
                    _scannedTextResult = value;
                    OnPropertyChanged("ScannedTextResult");
                }
            }
        }

        bool _actionAndVerifyAtCurrentStagePoistion;
        public bool ActionAndVerifyAtCurrentStagePoistion
        {
            get
            {
                return _actionAndVerifyAtCurrentStagePoistion;
            }
            set
            {
                if (_actionAndVerifyAtCurrentStagePoistion != value)
                {
                    _actionAndVerifyAtCurrentStagePoistion = value;
                    OnPropertyChanged("ActionAndVerifyAtCurrentStagePoistion");
                }
            }
        }


        public SubstrateMapToAutomationMapping SubstrateMapToAutomation
        { get; set; }

        public RunSettings()
        {
            CacheForFieldItems = new Dictionary<string, string>();
            // The barcode is taken from the static handoff, and the static is cleared right away,
            // so only the first RunSettings created after it was set gets the value; later ones
            // store null.
            CacheForFieldItems["BarcodeUsedToStartAutomation"] = CacheUsedToSolveStructuralAccessProblems.BarcodeUsedToStartAutomation;
            //make sure the value is only used once
            CacheUsedToSolveStructuralAccessProblems.BarcodeUsedToStartAutomation = null;
            // The font settings are created through a queued dispatcher action, so the property
            // can still be null right after construction.
            TaskServices.PerformQueueInvokeDispatcherAction(() =>
            {
                UserActionRequiredFontSettings = new SerializableFontSettings();
            });
        }

        /// <summary>
        /// Captures the generation first so the delayed close can tell whether the monitor was
        /// shown again in between. Without its own window, it hides the image processing service's
        /// monitor after the delay. With its own window, it first waits out the minimum display
        /// time in skip test mode, then closes the window on the dispatcher after the delay.
        /// </summary>
        public void CleanupFiducialMonitorWindow()
        {
            int cleanupGeneration = Volatile.Read(ref fiducialMonitorCleanupGeneration);
            if (fiducialMonitorWindow == null)
            {
                if (ImageProcessingService != null && ImageProcessingService.ImageProcessingMonitorShown())
                {
                    TaskServices.RunTask("RunSettings.CleanupFiducialMonitorWindow", async () =>
                    {
                        //Hack for showing the fiducial position
                        await Task.Delay(_fiducialMonitorDelay).ConfigureAwait(false);
                        // A WrapAroundFiducialMonitorNotShown that increments the counter during
                        // the 2000 ms wait cancels this hide.
                        if (cleanupGeneration == Volatile.Read(ref fiducialMonitorCleanupGeneration))
                        {
                            ImageProcessingService?.ImageProcessingMonitor(false);
                            imageprocessingmonitorshow = false;
                        }
                    });
                }
            }
            //in skipped mode the removing of monitor window happens too fast
            else if (fiducialMonitorWindow != null)
            {   
                // Blocks the calling thread here, before the delayed close is scheduled.
                if (SkipTestMode)
                {
                    WaitBeforeHidingFiducialMonitorWindow();
                }
            
                TaskServices.RunTask("RunSettings.CleanupFiducialMonitorWindow", async () =>
                {
                    //Hack for showing the fiducial position
                    await Task.Delay(_fiducialMonitorDelay).ConfigureAwait(false);
                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        if (fiducialMonitorWindow != null && cleanupGeneration == Volatile.Read(ref fiducialMonitorCleanupGeneration))
                        {
                            // Content is cleared before Close, so the next ShowFiducialMonitor,
                            // which creates a new window, builds its own content from the tester.
                            fiducialMonitorWindow.Content = null;
                            fiducialMonitorWindow?.Close();
                            // Close has already raised Closing and set the flag, so it is reset
                            // here to let the next ShowFiducialMonitor open a window.
                            doNotShowFiducialMonitor = false;
                            fiducialMonitorWindow = null;
                        }
                    }, nameof(CleanupFiducialMonitorWindow));
                });
            }
        }

        /// <summary>
        /// Stamped by every ShowFiducialMonitor call that reaches the window path; it is the start
        /// point of the minimum display time.
        /// </summary>
        private DateTime lastTimeFiducialShownInMonitorWindow = DateTime.Now;

        /// <summary>
        /// Sleeps the rest of the 2000 ms since the last show; for example, 500 ms elapsed gives a
        /// 1500 ms sleep, and 2000 ms or more gives none. The calling thread is blocked.
        /// </summary>
        private void WaitBeforeHidingFiducialMonitorWindow()
        {
            int ellapsedMilliseconds = (int)(DateTime.Now - lastTimeFiducialShownInMonitorWindow).TotalMilliseconds;
            if (ellapsedMilliseconds < _fiducialMonitorDelay)
            {
                Thread.Sleep(_fiducialMonitorDelay - ellapsedMilliseconds);
            }
        }

        /// <summary>
        /// Runs the action with the monitor hidden, then shows it again only if either monitor was
        /// open before. Incrementing the generation cancels the delayed close that the cleanup
        /// scheduled, and the null name makes the title reuse latestName.
        /// </summary>
        public void WrapAroundFiducialMonitorNotShown(ITester tester, Action action)
        {
            bool wasShown = false;
            if (fiducialMonitorWindow != null)
            {
                wasShown = true;
            }
            if (imageprocessingmonitorshow == true)
            {
                wasShown = true;
            }
            CleanupFiducialMonitorWindow();
            action.Invoke();
            if (wasShown == true)
            {
                Interlocked.Increment(ref fiducialMonitorCleanupGeneration);
                ShowFiducialMonitor(tester, null, currentFiducialAPI, currentFiducial);
            }
        }
        /// <summary>
        /// Returns early if the user closed the window or the run storage turns the monitor off. A
        /// null api with an image processing service present uses the service's monitor instead of
        /// the WPF window. Otherwise the window is created once, filled once from the tester, and
        /// shown or refreshed on the dispatcher.
        /// </summary>
        public void ShowFiducialMonitor(ITester tester, string name, IFiducialRecognitionApi api, Fiducial fiducial)
        {
            if (doNotShowFiducialMonitor)
                return;

            // A given name is remembered; a null name takes the last remembered one, so a re-show
            // keeps its title.
            if (name != null)
                latestName = name;
            else
                name = latestName;
            if (RunAutomationStorage != null && !RunAutomationStorage.ShowFiducialMonitor)
                return;

            // Stored before the checks below so a later WrapAroundFiducialMonitorNotShown can show
            // the same fiducial again.
            currentFiducialAPI = api;
            currentFiducial = fiducial;

            if (api == null && ImageProcessingService != null)
            {
                // Opens the service monitor only once; the title is updated on every call.
                if (imageprocessingmonitorshow == false)
                {
                    ImageProcessingService.ImageProcessingMonitor(true);
                    imageprocessingmonitorshow = true;
                }
                ImageProcessingService?.SetImageProcessingMonitorTitle(Resources.Fiducial_recognition_progress + (name == null ? null : " [" + name + ']'));
                return;
            }

            TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    if (fiducialMonitorWindow == null)
                    {
                        fiducialMonitorWindow = new Window
                        {
                            Owner = null,
                            Title = Resources.Fiducial_recognition_progress,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            ShowInTaskbar = true,
                            Width = 800,
                            Height = 600
                        };

                        fiducialMonitorWindow.Loaded += (s, e) =>
                        {
                            Trace.WriteLine("Fiducial window loaded");
                        };
                        fiducialMonitorWindow.Unloaded += (s, e) =>
                        {
                            Trace.WriteLine("Fiducial window unloaded");
                        };
                    }
                    //in skipped mode the showing and hiding of monitor window happens too fast
                    if (SkipTestMode)
                    {
                        // Runs on the dispatcher and holds it until the previous show has been
                        // visible for 2000 ms.
                        WaitBeforeHidingFiducialMonitorWindow();
                    }

                    // Content is built only when empty, that is, for a new window or after cleanup
                    // cleared it.
                    if (fiducialMonitorWindow.Content == null)
                    {
                        var wpfContent = tester.GetUserControlFiducialRecognitionProgress();
                        fiducialMonitorWindow.Content = wpfContent;
                    }

                    lastTimeFiducialShownInMonitorWindow = DateTime.Now;

                    // Another Closing handler is attached on each call; any of them marks the
                    // monitor as user-closed.
                    fiducialMonitorWindow.Closing += (s, e) =>
                    {
                        doNotShowFiducialMonitor = true;
                    };
                    fiducialMonitorWindow.Show();
                    fiducialMonitorWindow.Title = Resources.Fiducial_recognition_progress + (name == null ? null : " [" + name + ']');
                    // Cleared after Show so a close raised during earlier handling does not block
                    // the next show.
                    doNotShowFiducialMonitor = false;
                }, "ShowFiducialMonitor");
        }
  
        /// <summary>
        /// Returns true, meaning stop, when there is no tester, the tester is not running an
        /// automation, no real token was set (CancellationToken.None), or cancellation was
        /// requested.
        /// </summary>
        public bool CancelAutomation()
        {
            if (Tester == null || !Tester.RunningAutomation) { return true; }
            if (CancellationToken == CancellationToken.None || CancellationToken.IsCancellationRequested) { return true; }
            return false;
        }

        internal void CheckReportOnlineState(bool onlineState)
        {
            // Reports only when a remote host exists and is online; otherwise the call does
            // nothing.
            if (RemoteHost?.Online ?? false)
            {
                RemoteHost.ReportOnlineState(onlineState);
            }
        }

        /// <summary>
        /// Turns the offset off for the action and sets it back to true in finally, even if the
        /// action throws. It restores true, not the earlier value, so the end of a nested call
        /// turns it back on while the outer call is still running.
        /// </summary>
        internal void TemporarilyDisableUseToolToCameraDifference(Action action)
        {
            UseToolToCameraDifference = false;
            try
            {
                action.Invoke();
            }
            finally
            {
                UseToolToCameraDifference = true;
            }
        }
        /// <summary>
        /// The same as the synchronous wrapper; the flag stays false across every await inside
        /// asyncAction.
        /// </summary>
        internal async Task TemporarilyDisableUseToolToCameraDifferenceAsync(Func<Task> asyncAction)
        {
            UseToolToCameraDifference = false;
            try
            {
                await asyncAction.Invoke().ConfigureAwait(false);
            }
            finally
            {
                UseToolToCameraDifference = true;
            }
        }

        /// <summary>
        /// Only drops the stored fiducial; windows are closed through the Cleanup methods.
        /// </summary>
        public void Dispose()
        {
            currentFiducial = null;
        }

        /// <summary>
        /// Clears the stored api and fiducial so a later WrapAroundFiducialMonitorNotShown cannot
        /// show them again. The preview is unloaded before the window is closed, and the flag is
        /// reset so ShowImageProcessingMonitor can open a new window.
        /// </summary>
        public void CleanupImageProcessWindow()
        {
            currentFiducial = null;
            currentFiducialAPI = null;

            if (imageProcessingWindow != null)
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        imageProcessingWindow.UnloadCameraPreview();
                        imageProcessingWindow.Close();

                    }, nameof(CleanupImageProcessWindow));
            }
            imageProcessingWindow = null;
            doNotShowImageProcessingMonitor = false;
        }

        /// <summary>
        /// Creates and shows the window once and attaches the image processing service to it; the
        /// camera preview is loaded on every call. Tester must be set, because its
        /// CameraFocusService is passed to the preview.
        /// </summary>
        public void ShowImageProcessingMonitor(ICameraServiceUi cameraApi)
        {
            if (doNotShowImageProcessingMonitor)
                return;
            if (RunAutomationStorage != null && !RunAutomationStorage.ShowTestImageProcessingMonitor)
                return;

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                if (imageProcessingWindow == null)
                {
                    imageProcessingWindow = new WindowMonitorTestImageProcessing();
                    imageProcessingWindow.LoadImageProcessingService(ImageProcessingService);
                    imageProcessingWindow.Show();
                }
                imageProcessingWindow.LoadCameraPreview(cameraApi, Tester.CameraFocusService);
            }, nameof(ShowImageProcessingMonitor));


        }

        /// <summary>
        /// Closes the correction window and disposes the overlay, then reports the host online
        /// again, undoing the offline report made in ShowImageProcessingManualCorrection.
        /// </summary>
        public void CleanupManualCorrection()
        {
            if (viewImageProcessingManualCorrection != null)
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    viewImageProcessingManualCorrection.Close();
                }, nameof(CleanupManualCorrection));
                viewImageProcessingManualCorrection = null;
            }
            vmTestImageProcessingManualCorrection?.GraphicalOverlay?.Dispose();
            vmTestImageProcessingManualCorrection = null;
            CheckReportOnlineState(true);
        }
        /// <summary>
        /// Builds a new view model and window on every call and reports the remote host offline
        /// while the user corrects.
        /// </summary>
        public void ShowImageProcessingManualCorrection(ITester tester, IndexedAutomation indexedAutomation)
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                vmTestImageProcessingManualCorrection = new ViewModelTestImageProcessingManualCorrection(tester, indexedAutomation);
                viewImageProcessingManualCorrection = new ViewWindowTestImageProcessingManualCorrection
                {
                    DataContext = vmTestImageProcessingManualCorrection
                };
                viewImageProcessingManualCorrection.Show();
                CheckReportOnlineState(false);
            }, nameof(ShowImageProcessingManualCorrection));
        }

        public bool IsManualCorrectionConfirmed()
        {
            if (vmTestImageProcessingManualCorrection == null)
                return false;
            return vmTestImageProcessingManualCorrection.IsConfirmed();
        }

        public bool IsManualCorrectionCanceled()
        {
            // Without a correction window this returns true, so callers treat a missing dialog as
            // canceled, while confirmed and skipped return false.
            if (vmTestImageProcessingManualCorrection == null)
                return true;
            return vmTestImageProcessingManualCorrection.IsCanceled();
        }

        public void ClearSkip()
        {
            // Requires an open correction window; with none, the view model is null.
            vmTestImageProcessingManualCorrection.ClearSkip();
        }

        /// <summary>
        /// Without a correction view model the action is not run. Otherwise the skip, cancel and
        /// next buttons are enabled only while the action runs and are disabled again even if it
        /// throws.
        /// </summary>
        public void WrapAroundAllowSkipCancelAndNextButtons(Action action)
        {
            if (vmTestImageProcessingManualCorrection == null)
                return;

            try
            {
                vmTestImageProcessingManualCorrection.AllowSkipCancelAndNextButtons = true;
                action.Invoke();
            }
            finally
            {
                vmTestImageProcessingManualCorrection.AllowSkipCancelAndNextButtons = false;
            }
        }

        public bool IsManualCorrectionSkipped()
        {
            if (vmTestImageProcessingManualCorrection == null)
                return false;
            return vmTestImageProcessingManualCorrection.IsSkipped();
        }

        public void LoadTestImageProcessingPosition(TestImageProcessingPosition tip)
        {
            // Does nothing without a correction window. The position must be set before it is
            // loaded and the correction started.
            if (vmTestImageProcessingManualCorrection != null)
            {
                vmTestImageProcessingManualCorrection.TIP = tip;
                vmTestImageProcessingManualCorrection.LoadTestImageProcessingPosition();
                vmTestImageProcessingManualCorrection.StartManualCorrection();
            }
        }

        public void ShowImageProcessingResultInMonitorWindow(TestImageProcessingPosition tip)
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // Does nothing if the image processing monitor is not open.
                imageProcessingWindow?.LoadWireDetectPosition(tip);
            }, nameof(ShowImageProcessingResultInMonitorWindow));
        }
    }

    /// <summary>
    /// A static handoff read and cleared by the RunSettings constructor, so a barcode set here
    /// reaches exactly one run.
    /// </summary>
    public static class CacheUsedToSolveStructuralAccessProblems
    {
        public static string BarcodeUsedToStartAutomation { get; set; }
    }
}
