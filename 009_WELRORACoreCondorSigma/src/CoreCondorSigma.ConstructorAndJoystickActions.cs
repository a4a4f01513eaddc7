/*
 * Holds the tester's bindable state properties, its construction and disposal, the joystick button
 * wiring and a set of tweezer, sensor, barcode and light helpers used by the UI. Property setters
 * raise change notification only when the value actually changes. AddBaseJoystickCommandsForTester
 * binds joystick buttons to private Perform* handlers, most of which return at once while
 * MachineBusy or RunningAutomation is set. Sensor changes run through GetSensorPositionFromMethod,
 * which picks an index, and SelectSensorByPosition, which deactivates the current tweezer and
 * switches sensors inside WrapAroundJoyStick, possibly moving Z first. The press and release
 * handlers for the cavity cleaner share the _tweezertipCavityCleanPressed flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.EasyJoysticks;
using WELRORA.Methods;
using WELRORA.CoreCondorSigma.Viewmodels;
using WELRORA.CoreCondorSigma.Views;
using WELRORA.Mock.BarcodeScanner.ServiceUI;
using WELRORA.Mock.BarcodeScanner.UI;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using static WELRORA.UtilsManaged.Utils;
using static WELRORA.UtilsManaged45.Utils45;
using IStageMover = WELRORA.SigmaInterfaces.IStageMover;

namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma
        : Motherboard, ITester, IServicesForAutomation, IMoveApi, ITesterSupportForFindingFiducial, ICameraControl,
            ICameraControlBasic, IMoveXY, IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable,
            IMoveZ, ILinearMoveApi, ISimpleMoveApi, ISimplePositionApi, IWrapAroundJoystick, IRotationalMoveApi,
            IMoveZWithTDDetection, IMoveApiWaferMap, ITesterSupportForEditingMethods, IFindFiducialApi,
            IForceMeasurements, IForceReaderExtended, IForceReader, IRawForceCountReader, IGeneralControlApi,
            IWrapAroundMachineBusy, IRemotelyControllableBondTester, ISensorController, INotifyPropertyChanged,
            IWaferTableHost, ITouchdownExecution, IAtomicStepsApi, ITesterSupportForWaferLoader, ITesterEvents,
            IAbortRequestProvider, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView,
            ISystemStateManager, IAnalogOutputProvider, IProgressIndicator, ISafetyOverrideWithSlowSpeedMode,
            IStageMover, IHasRightEdgeLeadframePositions, IBarcodeHost, IHasMaintenanceTasks, IApplyLoadProvider,
            IJoystickPropertyProvider, ILightController, IMasterLightProvider, IFiducialSink,
            IEquatable<CoreCondorSigma>, IVirtualAxesProvider, IExternalMotionPlatformEventHandler,
            ITouchdownDetectedEventHandler, IJoystickEventHandler, IPositionEventHandler, IPositionEventHandler2,
            ISafetyIssuesEventHandler, IExceptionEventHandler, IGetStagePosition, IDigitalIOProvider, IIOProvider
    {
        public UIElement TemperatureCorrectionContentControl
        {
            get => _temperatureCorrectionContentControl;
            set
            {
                // Compares by reference, so assigning the same element instance again raises no
                // notification.
                if (_temperatureCorrectionContentControl != value)
                {
                    _temperatureCorrectionContentControl = value;
                    OnPropertyChanged(nameof(TemperatureCorrectionContentControl));
                }
            }
        }

        public IRemoteService RemoteService { get; set; }

        /// <summary>
        ///     Loader can be configured in machineparameters (it can be a mock loader),
        ///     but _isLoadportUsed determines whether or not it is used.
        /// </summary>
        public bool IsLoadportUsed
        {
            get { return _isLoadportUsed; }
            set
            {
                if (_isLoadportUsed != value)
                {
                    _isLoadportUsed = value;
                    OnPropertyChanged(nameof(IsLoadportUsed));
                }
            }
        }

        public bool IsOnline
        {
            get => _isOnline;
            set
            {
                // Same change-only rule as the other setters, written as an early return.
                if (_isOnline == value) return;
                _isOnline = value;
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public bool LoaderAccessManualMode
        {
            get { return _loaderAccessManualMode; }
            set
            {
                if (_loaderAccessManualMode != value)
                {
                    _loaderAccessManualMode = value;
                    OnPropertyChanged(nameof(LoaderAccessManualMode));
                }
            }
        }

        public bool SecsGemConnectionEnable
        {
            get { return _secsGemConnectionEnable; }
            set
            {
                if (_secsGemConnectionEnable != value)
                {
                    _secsGemConnectionEnable = value;
                    OnPropertyChanged(nameof(SecsGemConnectionEnable));
                }
            }
        }

        public override bool OnlineRemote
        {
            get { return _onlineRemote; }
            set
            {
                if (_onlineRemote != value)
                {
                    _onlineRemote = value;
                    OnPropertyChanged(nameof(OnlineRemote));

                    // The trace runs after OnPropertyChanged, so any handlers reacting to the
                    // change have already run before the new value is logged.
                    Trace.WriteLine($"{nameof(OnlineRemote)} = {OnlineRemote}");
                }
            }
        }

        public bool OnlineRemoteIsLocked
        {
            get { return _onlineRemoteIsLocked; }
            set
            {
                if (_onlineRemoteIsLocked != value)
                {
                    _onlineRemoteIsLocked = value;
                    OnPropertyChanged(nameof(OnlineRemoteIsLocked));

                    // Only real changes are traced, so repeated writes of the same value leave no
                    // log entries.
                    Trace.WriteLine($"{nameof(OnlineRemoteIsLocked)} = {OnlineRemoteIsLocked}");
                }
            }
        }
        #region parameters for the clean tool procedure

        // Readonly, so every lock taken on it uses the same instance; the object is a LockClass
        // held under the type object.
        private readonly object _syncObjectCleanToolProcedureParameters = new LockClass();

        #endregion parameters for the clean tool procedure

        // Starts empty and can only be replaced from inside the class; ConfigurePeripherals hands
        // it to IBackupHelper together with _peripherals.
        public UtilsManaged.SerializableDictionary<string, byte[]> ConfigurationPeripherals { get; private set; } =
            new() { };

        // Positions in this class are in meters (traces multiply by 1e6 to print µm), so 10e-6 is
        // a 10 µm step for Z.
        private readonly double jogMoveStepZ = 10e-6d;
        // Same 10 µm default as the Z step, but not readonly, so the XY jog step can be changed at
        // run time.
        private double _jogMoveStepXy = 10e-6;
        private double _waferTableCleaningSpeed = 0.015;

        private bool _isAtToolPosition = true;

        private bool _moveUpAutomaticallyWhenTweezerOrSensorTooHot = true;
        private bool _blockMovingDownWhenTweezerOrSensorTooHot = true;

        private List<CancellationTokenSource> registeredCancellationTokenSources = new List<CancellationTokenSource>();

        private Queue<IExternalMotionPlatformCommand> queuedIExternalMotionPlatformCommands = new Queue<IExternalMotionPlatformCommand>();

        private ObservableCollection<IOConnectionRule> _ioConnectionRules = new ObservableCollection<IOConnectionRule>();
        private ObservableCollection<IOConnectionRule> _ioConnectionRulesAnalog = new ObservableCollection<IOConnectionRule>();

        private Dictionary<string, string> AssociatedFunctionsWithDefaultPinWithoutCN = new Dictionary<string, string>();

        // The list constructor copies the enumeration of supported camera positions, so later
        // edits to MachineSpecificStagePositionsWithCamera do not change that source.
        public CoreCondorSigma()
        {
            SetStagePositionForPicturesAfterMeasurement(StagePosition.WaferTable);
            StagePositionForPicturesOfDie = StagePosition.WaferTable;
            MachineSpecificStagePositionsWithCamera =
                new List<MachineSpecificStagePositionWithCamera>(MachineSpecificStagePositionWithCamera
                    .GetAllSupportedMachineSpecificStagePositionsWithCamera());
        }

        // On every MU change the P axis is switched to virtual first, then the current tweezer
        // serial numbers are handed to the measurement unit for checking. Any exception is passed
        // to Utils.HandleException instead of escaping into the code that raised the event.
        private void CoreCondorSigma_MuChanged(object sender, MuChangedEventArgs e)
        {
            try
            {
                // when the mu is disconnected, change to WorkAreaMode Virtual 
                SwitchToVirtualAxis(MotionAxes.P, false, true);


                //update mu tweezer assignment
                var tweezerSerialNumbers = new List<string>();


                // With no tweezer list, an empty serial list is still passed on; with no
                // measurement unit the check is skipped by the null-conditional call.
                if (null != _tweezers)
                    foreach (var tweezer in _tweezers)
                        tweezerSerialNumbers.Add(tweezer.SerialNumber);

                MeasurementUnit?.CheckTweezerAssignment(tweezerSerialNumbers);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        // The system state is set to forced shutdown before the _disposed check, so this runs on
        // every Dispose call, including repeated ones.
        protected override void Dispose(bool disposing)
        {
            SystemStateManager?.SetSystemStateUnscheduledDownTime(SystemStateSubStateUnscheduledDownTime
                .ForcedShutDown);

            if (!_disposed)
            {
                // The timer and the disposable trigger and state manager are released only on the
                // disposing path; _disposed is set and the base class is disposed exactly once.
                if (disposing)
                {
                    _memoryMonitorTimer?.Dispose();

                    // ReSharper disable once SuspiciousTypeConversion.Global
                    Utils.SafeDispose(new[] { ExternalInputTrigger as IDisposable, SystemStateManager as IDisposable });
                    ExternalInputTrigger = null;
                }

                _disposed = true;

                base.Dispose(disposing);
            }
        }

        protected override void ConfigurePeripherals()
        {
            // Passes CancellationToken.None, so this configuration step cannot be cancelled from
            // here.
            IBackupHelper.ConfigurePeripherals(_peripherals, ConfigurationPeripherals, CancellationToken.None);
        }

        #region Joysticks

        /// <summary>
        /// Ordering of commands is only correct if the commands that are already there are added in
        /// the right order.
        /// </summary>
        public void AddBaseJoystickCommandsForTester()
        {
            // The shared singleton handler is configured. The always-handled buttons are set
            // before any command is added, and each command is labelled with class and method
            // name.
            var b = JoystickButtonFunctionalityHandlerSingleton.Instance;

            b.SetButtonsHandledAlways(GetButtonsHandledAlways());

            b.AddOrAdjustButtonPressedCommand(JoystickButtons.ApplyVacuum,
                new RelayCommandBusyCheck(PerformToggleAirValve, $"{nameof(CoreCondorSigma)}.{nameof(PerformToggleAirValve)}"));
            
            b.AddOrAdjustButtonPressedCommand(JoystickButtons.BlueSharp2,
                new RelayCommandBusyCheck(PerformToggleSecondAirValve, $"{nameof(CoreCondorSigma)}.{nameof(PerformToggleSecondAirValve)}"));

            b.AddOrAdjustButtonPressedCommand(JoystickButtons.Park,
                new RelayCommandBusyCheck(PerformJoystickWrappedPark, $"{nameof(CoreCondorSigma)}.{nameof(PerformJoystickWrappedPark)}"));

            b.AddOrAdjustButtonPressedCommand(JoystickButtons.Null,
                new RelayCommand(PerformNullSensor, $"{nameof(CoreCondorSigma)}.{nameof(PerformNullSensor)}"));

            b.AddOrAdjustButtonPressedCommand(JoystickButtons.LowerLimit,
                new RelayCommand(PerformLowerLimitPressed, $"{nameof(CoreCondorSigma)}.{nameof(PerformLowerLimitPressed)}"));

            b.AddOrAdjustButtonPressedCommand(JoystickButtons.Delete,
                new RelayCommand(PerformClearLowerLimitPressed, $"{nameof(CoreCondorSigma)}.{nameof(PerformClearLowerLimitPressed)}"));

            b.AddOrAdjustButtonPressedCommand(JoystickButtons.BlueDot,
                new RelayCommandBusyCheck(PerformCleanToolByBlowing, $"{nameof(CoreCondorSigma)}.{nameof(PerformCleanToolByBlowing)}"));

            b.AddOrAdjustButtonPressedCommand(JoystickButtons.YellowDot,
                new RelayCommand(PerformTweezertipCavityCleanPressed, $"{nameof(CoreCondorSigma)}.{nameof(PerformTweezertipCavityCleanPressed)}"));

            // LowerLimit and YellowDot have both press and release commands; the release handlers
            // undo what the press handlers started.
            b.AddOrAdjustButtonReleasedCommand(JoystickButtons.LowerLimit,
                new RelayCommand(PerformLowerLimitReleased, $"{nameof(CoreCondorSigma)}.{nameof(PerformLowerLimitReleased)}"));
            
            b.AddOrAdjustButtonReleasedCommand(JoystickButtons.YellowDot,
                new RelayCommand(PerformTweezertipCavityCleanReleased, $"{nameof(CoreCondorSigma)}.{nameof(PerformTweezertipCavityCleanReleased)}"));
        }

        #endregion

        public List<CameraToStagePositionMapping> GetCameraToStagePositionMappings()
        {
            // Returns the stored list itself, not a copy, so changes by the caller affect this
            // tester.
            return _cameraToStagePositionMappings;
        }

        public void SetCameraToStagePositionMappings(List<CameraToStagePositionMapping> cameraToStagePositionMappings)
        {
            // Stores the caller's list reference as is; null is accepted and later returned by the
            // getter.
            _cameraToStagePositionMappings = cameraToStagePositionMappings;
        }

        private void PerformLowerLimitPressed()
        {
            if (MachineBusy || RunningAutomation) return;

            // The two flags mean pressed and clear: LowerLimit press passes (true, false), Delete
            // passes (true, true) and LowerLimit release passes (false, false).
            LocallyHandleLowerLimitButtonPress(true, false);
        }

        private void PerformClearLowerLimitPressed()
        {
            if (MachineBusy || RunningAutomation) return;

            LocallyHandleLowerLimitButtonPress(true, true);
        }

        private void PerformLowerLimitReleased()
        {
            if (MachineBusy || RunningAutomation) return;

            LocallyHandleLowerLimitButtonPress(false, false);
        }

        private void PerformToggleAirValve()
        {
            if (MachineBusy || RunningAutomation) return;

            // Holding Alt while pressing the vacuum button toggles valve index 1 instead of 0; the
            // BlueSharp2 button always toggles index 1.
            ToggleAirvalve( UtilsKeys.IsAltKeyPressed() ? 1 : 0);
        }
        
        private void PerformToggleSecondAirValve()
        {
            if (MachineBusy || RunningAutomation) return;

            ToggleAirvalve(1);
        }

        private void PerformJoystickWrappedPark()
        {
            // Parking runs inside WrapAroundJoyStick with flags (true, true, false), the same
            // flags SelectSensorByPosition uses.
            WrapAroundJoyStick(() => PerformPark(), true, true, false);
        }

        // Opens a closed tweezer, moves to the park position at user max velocity, parks the
        // measurement unit and switches to the sensor it reports if that differs from the active
        // one. Unlike the button handlers, only RunningAutomation stops it, not MachineBusy.
        public void PerformPark()
        {
            Utils45.LogFunctionCall(this, nameof(PerformPark));

            if (RunningAutomation) return;

            if (null != SelectedTweezer)
            {
                Utils.ReportProgress("Open tweezer");

                if (SelectedTweezer.IsClosed)
                    SelectedTweezer.OpenTweezer();
            }

            AbortInProgress = false;

            Utils.ReportProgress("Moving to park position");

            var posParkAbs = AbsPositionPark;
            // The current position is read with the same concentricity setting as the target, so
            // GotoPosition gets start and target in the same frame.
            var curPos = GetPositionRaw(true, posParkAbs.ApplyConcentricityCorrection);
            GotoPosition(posParkAbs, curPos, maxVelocityUser, true);

            curPos = GetPositionRaw(true, posParkAbs.ApplyConcentricityCorrection);

            // Park returns a nullable sensor index; with no measurement unit the result is null
            // and no sensor switch follows.
            var posIndexSensorParked = MeasurementUnit?.Park();

            Utils.ReportProgress("Parked");

            if (posIndexSensorParked != null)
            {
                int intIndexParkSensor = posIndexSensorParked.GetValueOrDefault();
                if (MeasurementUnit.PositionIndexActiveSensor != intIndexParkSensor)
                {
                    // Switches with moveToChangePosition false, so no Z move is made to the
                    // rotation height here. WrapAroundMachineNotBusy wraps the call.
                    WrapAroundMachineNotBusy(() => SelectSensorByPosition(intIndexParkSensor, false));
                }
            }
        }

        private void PerformNullSensor()
        {
            if (MachineBusy || RunningAutomation) return;

            // Nulling comes first and the overload clear second; joysticks are then re-enabled
            // only if the machine is still not busy.
            NullSensor();
            ClearSensorOverloadOnOlderFirmwareVersions();

            // The speed level enum is compared as an integer: level 1 skips re-enabling joysticks,
            // levels 2 and above try it.
            if (!MachineBusy && 2 <= (int)MachineParameters.OperatorJoystickSpeedLevel)
            {
                try
                {
                    EnableJoysticksLessConditions(true, false);
                }
                catch (JoystickControlException ex)
                {
                    Trace.WriteLine(
                        $"{GetNameOfCallingFunction(nameof(PerformNullSensor))}: Joysticks not enabled: ({ex.Message})");
                }
                catch (MustBeHomedException ex)
                {
                    Trace.WriteLine(
                        $"{GetNameOfCallingFunction(nameof(PerformNullSensor))}: Joysticks not enabled: ({ex.Message})");
                }
            }
        }

        private void PerformCleanToolByBlowing()
        {
            if (MachineBusy || RunningAutomation) return;

            // A missing cleaner is reported through ReportError and the handler returns; no
            // exception leaves the button command.
            if (null == ToolCleaner)
            {
                ReportError(new IOPortNotAssignedException("Tool cleaner has not been configured"));
                return;
            }

            // Blows for the same duration used after each measurement, which is also the default
            // returned by GetDefaultBasicCleanParameters; the call cannot be cancelled.
            ToolCleaner.BlowDebrisFromSurface(DurationAirValveAfterEachMeasurement, CancellationToken.None);
        }

        private void PerformTweezertipCavityCleanPressed()
        {
            if (MachineBusy || RunningAutomation) return;

            if (null == HeatedCleaner)
            {
                ReportError(new IOPortNotAssignedException("Contactless cavity cleaner has not been configured"));
                return;
            }

            // Heater is switched on before air. The flag is set only after both calls return, so a
            // failed switch-on leaves it false.
            HeatedCleaner.ApplyHeater(true);
            HeatedCleaner.ApplyAir(true);
            _tweezertipCavityCleanPressed = true;
        }

        // Set only by a press that switched heater and air on, and cleared by every release that
        // gets past the busy check.
        private bool _tweezertipCavityCleanPressed;

        // Release switches heater and air off together. While the machine is busy or automation
        // runs it does so only when the press switched them on, so a release during busy does
        // not leave them on and does not switch off what the running job uses.
        private void PerformTweezertipCavityCleanReleased()
        {
            if ((MachineBusy || RunningAutomation) && !_tweezertipCavityCleanPressed) return;
            // Cleared before the null check, so a release with no cleaner configured still resets
            // the flag.
            _tweezertipCavityCleanPressed = false;

            if (null == HeatedCleaner)
            {
                ReportError(new IOPortNotAssignedException("Contactless cavity cleaner has not been configured"));
                return;
            }

            
            HeatedCleaner.ApplyHeater(false);
            HeatedCleaner.ApplyAir(false);
        }

        public void UpdateRmuRotationHeightToCurrent()
        {
            // Without a stored rotation position nothing happens and no message is shown.
            if (AbsPositionRmuRotation != null)
            {
                // Takes the current Z as the new rotation height in memory only; per the progress
                // message, it is stored in the tester only when the user saves.
                AbsPositionRmuRotation.z = GetZPosition(false);
                Utils.ReportProgress("RMU rotation z-height is set. Click Save button to store in the tester");
            }
        }

        public UserControl UserControlJoySticks
        {
            get
            {
                // Created once on first access with this tester as DataContext; later reads return
                // the same control.
                if (_userControlJoySticks == null)
                {
                    _userControlJoySticks = new UserControlJoysticks() { DataContext = this };
                }

                return _userControlJoySticks;
            }
        }

        public UIElement UIElementBasicControls
        {
            get
            {
                // Unlike UserControlJoySticks, a new control is built on every read and replaces
                // the previous one in the field.
                _uiElementBasicControl = new UserControlBasicControls() { DataContext = this };
                return _uiElementBasicControl;
            }
        }

        public ITweezer GetTweezer(IHasTweezer hasTweezer)
        {
            // A null hasTweezer throws NullReferenceException here, because its serial number is
            // read before any check.
            return GetTweezer(hasTweezer.SerialNoCorrespondingTweezer);        
        }

        public ITweezer GetTweezer(string serialNr)
        {
            // Only the selected tweezer can be found; a matching serial of any other tweezer still
            // gives null.
            if (null != SelectedTweezer && SelectedTweezer.SerialNumber == serialNr)
                return SelectedTweezer;
            
            return null;
        }

        public void OpenTweezer()
        {
            // With no tweezer selected, open, close and toggle do nothing and report nothing.
            SelectedTweezer?.OpenTweezer();
        }

        public void CloseTweezer(double closeForce)
        {
            SelectedTweezer?.CloseTweezer(closeForce);
        }

        public void ToggleTweezer(PinchParameters pinchParameters)
        {
            SelectedTweezer?.ToggleTweezer(pinchParameters.OpenMaximally, pinchParameters.OpeningDistance,
                pinchParameters.CloseMaximally, pinchParameters.Force, pinchParameters.ClosingDistance);
        }

        public string ScanBarcode()
        {
            // Throws instead of returning null, so callers always get a scan result or an
            // exception.
            if (_barcodeScanner == null)
            {
                throw new BarcodeScannerException("No barcode scanner has been configured", SigmaInterfaceApplicationErrors.CouldNotInstantiateBarcodeScanner);
            }

            return _barcodeScanner.ScanAndWait(5d);
        }

        /// <returns>index of selected sensor (even if the same as before) or negative value if the sensor was either filtered out, canceled or no sensor suitable at all</returns>
        public int GetSensorPositionFromMethod(Window owner, IMethod method, double? forceRange, bool showDialog,
            bool showSelection)
        {
            // Returns -1 when there is no measurement unit, no assembly array or no suitable
            // sensor, and -2 when the selection window is cancelled. Example: assemblies [A with
            // no sensor, B with range 10, C with range 50], forceRange 50 and C suitable give
            // candidates {2}; with showDialog false the result is 2.
            if (!(MeasurementUnit is { } startedMeasurementUnit )) return -1;

            var sensorAssemblies = startedMeasurementUnit.SensorAssemblies;
            if (null == sensorAssemblies) return -1;

            // find sensorassemblies that are suitable
            var candidatesForSelection = new List<int>();
            for (var index = 0; index < sensorAssemblies.Length; index++)
            {
                var candidate = sensorAssemblies[index];
                if (null == candidate || null == candidate.Sensor) continue;

                // The force range filter is an exact double comparison, and it applies only when
                // forceRange has a value.
                if (forceRange.HasValue && forceRange.Value != candidate.GetForceRange()) continue;

                if (method.IsSensorAssemblySuitable(candidate))
                    candidatesForSelection.Add(index);
            }

            // - if not even one is suitable -> message and return false
            if (candidatesForSelection.Count == 0)
            {
                // The error box is shown even when showDialog and showSelection are false, so
                // callers without UI still get it.
                Utils.MessageBoxImpl.MessageBoxShow(owner, Resources.There_is_no_sensor_suitable_for_the_method_selected,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, false);

                return -1; 
            }

            // - if exactly one is suitable, select it
            if (candidatesForSelection.Count == 1)
            {
                if (showDialog)
                {
                    var sensorAssembly = startedMeasurementUnit.SensorAssemblies[candidatesForSelection[0]];

                    // Answering No, or a null assembly, returns the active sensor index, so the
                    // caller keeps the current sensor.
                    if (null != sensorAssembly &&
                        Utils.MessageBoxImpl.MessageBoxShow(owner, string.Format(Resources.F1_Rotation_to__sensor_required_Proceed,
                            sensorAssembly.Name), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, false) == MessageBoxResult.Yes)
                    {
                        return candidatesForSelection[0]; // Sensor 1 shall be set
                    }

                    return startedMeasurementUnit.PositionIndexActiveSensor; // return index of current sensor
                }

                return candidatesForSelection[0]; // Sensor 1 shall not be set manually > return as is
            }

            if (candidatesForSelection.Count > 1)
            {
                if (showSelection)
                {
                    // With several candidates the user picks from a window; with showSelection
                    // false the first candidate in array order is returned.
                    var selectedSensorPosition = GetSelectSensorFromPositionListWindow(owner, candidatesForSelection);
                    return selectedSensorPosition != null 
                           && candidatesForSelection.Count != 0
                        ? (int)selectedSensorPosition
                        : -2;
                }

                return candidatesForSelection[0];
            }

            return -1;
        }

        public int? GetSelectSensorFromPositionListWindow(Window owner, IEnumerable<int> posList)
        {
            var selectSensorFromPositionListWindow = new WindowSelectSensorFromPositionList(owner, this, posList);

            // A window closed without confirmation returns null, which GetSensorPositionFromMethod
            // turns into -2.
            return selectSensorFromPositionListWindow.ShowDialog() == true
                ? selectSensorFromPositionListWindow.SelectedSensorPosition
                : null;
        }

        public UIElement GetUIElementScannerManualControl()
        {
            if (_barcodeScanner == null)
            {
                throw new BarcodeScannerException("No barcode scanner has been configured", SigmaInterfaceApplicationErrors.CouldNotInstantiateBarcodeScanner);
            }

            // The MEF check comes first, so a scanner that implements both interfaces gets its own
            // control, not the mock status bar.
            var mefBasedBarcodeScanner = _barcodeScanner as IBarcodeScannerMef;
            if (null != mefBasedBarcodeScanner)
            {
                return mefBasedBarcodeScanner.GetUIElementManualControl();
            }


            var scanner = _barcodeScanner as IMockBarcodeScannerServiceUi;
            if (scanner != null)
            {
                return new StatusBarView()
                {
                    DataContext = new StatusBarViewModel(scanner)
                };
            }

            // A scanner of any other kind gives null rather than an exception.
            return null;
        }

        public void AdjustSensorSettings(IUserRightsEvaluator userRightsEvaluator) =>
            UtilsParentWindowTracking.WrapAroundShowDialogWindow(
                new ViewWindowSensorSetup(new ViewModelSensorSetup(CurrentlyActiveSensorAssembly, this, userRightsEvaluator)));

        public UIElement GetUIElementForControllingLights()
        {
            Utils45.LogFunctionCall(this, nameof(GetUIElementForControllingLights));

            var allLightControllers = GetAllLightControllers();
            // Only a null list throws; an empty list returns an empty StackPanel.
            if (allLightControllers == null)
            {
                throw new CoreCondorSigmaException("No light controllers", ApplicationErrors.NoLightController);
            }
            
            var parentContainer = new StackPanel();

            foreach (var controller in allLightControllers)
            {
                // Each controller's element is placed in a left-aligned, half-transparent group
                // box headed by the controller's description, stacked in the order returned.
                var userControl = controller.GetUIElementLight(this) as UserControl;
                userControl!.Margin = new Thickness(3);
                var groupBox = new GroupBox()
                {
                    Background = Utils.HalfTransparent,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Header = controller.LightControllerDescription,
                    Margin = new Thickness(3),
                    Content = userControl
                };

                parentContainer.Children.Add(groupBox);
            }

            return parentContainer;
        }

        public IJoystickButtonFunctionalityHandler GetJoystickButtonFuctionalityHandler() =>
            JoystickButtonFunctionalityHandlerSingleton.Instance;

        public UIElement GetUIElementForControllingTweezer()
        {
            if (null == SelectedTweezer)
                throw new NoTweezerException("No tweezer", TesterApplicationErrors.NoTweezer);

            return SelectedTweezer.GetUIElementControlTweezerInMethodEditor();
        }

        // Gives 0 when no tweezer is selected, not an exception.
        public double TweezerDefaultOpeningDistance => null != SelectedTweezer ? SelectedTweezer.DefaultOpeningDistance : 0d;

        public BasicCleanParameters GetDefaultBasicCleanParameters()
        {
            return new BasicCleanParameters()
            {
                Duration = DurationAirValveAfterEachMeasurement
            };
        }

        public double MasterlightIntensity => LightIntensity;

        public void SelectSensorByPosition(int sensorPosition, bool moveToChangePosition)
        {
            // Uses the stored rotation height AbsPositionRmuRotationZ when the caller gives none.
            SelectSensorByPosition(sensorPosition, moveToChangePosition, AbsPositionRmuRotationZ);
        }

        public void SelectSensorByPosition(int sensorPosition, bool moveToChangePosition, double rotationHeight)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}(sensorPosition = {1}, moveToChangePosition = {2}, rotationHeight: {3:F0} [µm])",
                GetNameOfCallingFunction(nameof(SelectSensorByPosition)), sensorPosition, moveToChangePosition, 1e6 * rotationHeight));

            // The current tweezer is unsubscribed and deactivated before the index comparison, so
            // this happens even when the requested sensor is already active.
            if (SelectedTweezer != null)
            {
                SelectedTweezer.SensorMayMoveDownStateChanged -= SelectedTweezer_TweezerMayMoveDownStateChanged;
                SelectedTweezer.DeActivate();
            }

            WrapAroundJoyStick(() =>
                                {
                                    // Nothing changes when there is no measurement unit or the
                                    // index is already active, apart from the tweezer deactivation
                                    // above.
                                    if (MeasurementUnit != null && (sensorPosition != MeasurementUnit.PositionIndexActiveSensor))
                                    {
                                        if (moveToChangePosition)
                                        {
                                            double zPos = GetZPosition(false);
                                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Current z-position = {0:F0}", 1e6 * zPos));

                                            // Tolerance is 3 µm. Example: z = 120 µm and rotation
                                            // height 100 µm differ by 20 µm, so tool protection is
                                            // turned off, Z moves to 100 µm, then the sensor
                                            // rotates; at z = 101.5 µm the sensor rotates with no
                                            // move and protection left as it was.
                                            if (Math.Abs(rotationHeight - zPos) > 3e-6)
                                            {
                                                MeasurementUnit.EnableToolprotection(false);

                                                // Z is moved only when the rotation height is below
                                                // the current z; when it is above, tool protection
                                                // is still turned off but Z stays where it is.
                                                if (rotationHeight < zPos)
                                                {
                                                    LinearAxisMoveAbsolute(MotionAxes.Z, rotationHeight, zPos,
                                                        maxVelocityUser.z, true, false);
                                                }

                                                MeasurementUnit.SelectSensorByPosition(sensorPosition);
                                            }
                                            else
                                            {
                                                Trace.WriteLine($"The current z-position is close enough to the rotation height ...");

                MeasurementUnit.SelectSensorByPosition(sensorPosition);
                                            }
                                        }
                                        else
                                            MeasurementUnit.SelectSensorByPosition(sensorPosition);
                                        // Runs after each sensor change on all three paths, so the
                                        // work area mode always matches the newly selected sensor.
                                        ReEnforceWorkAreaModeForCurrentSensor();

                    }
                }, true, true, false);
        }


        public UIElement GetUIElementState(IAuthorizableUserControlFinder autorizableUserControlFinder,
            IUserRightsEvaluator userRightsEvaluator, IMachineParametersCamera machineParametersCamera)
            => new UserControlTesterStatus(this, autorizableUserControlFinder, userRightsEvaluator, machineParametersCamera);

        public IEnumerable<IHasUIElementForStatusbar> GetComponentsWithStatusBarForModalWindows()
        {
            var hasUiElementForStatusbars = new List<IHasUIElementForStatusbar>();
            // Returns at most one component: the break stops at the first ISystemStateManager
            // found. The list is empty when none is present.
            foreach (var component in ComponentsWithStatusBar)
            {
                if (component is ISystemStateManager)
                {
                    hasUiElementForStatusbars.Add(component);
                    break;
                }

            }

            return hasUiElementForStatusbars;
        }
    }
}
