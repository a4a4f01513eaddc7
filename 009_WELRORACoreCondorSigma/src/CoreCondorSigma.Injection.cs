/*
 * Lets the tester jog, move and read its X, Y and Z axes, receive its collaborators, and react to
 * the handshake of an inline machine and to an external stop trigger. Most Inject methods only
 * store a reference. Some also subscribe to events, hand this instance back, or forward the object
 * to the measurement unit. The order of calls matters: InjectLeadframeLoader passes on the
 * SECS/GEM service UI stored by InjectSecsGemUsingFablinkServiceUi, and
 * InjectExternalTouchdownProvider only informs a MeasurementUnit that already exists.
 * InjectCompositionContainer fills the MEF imports and then picks the preferred fiducial
 * recognition API from the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using WELRORA.AutoClamper.ServiceUI;
using System.Text;
using System.Windows;
using MvvmFoundation.Wpf;
using WELRORA.BaseClasses;
using WELRORA.BridgeInterfaces;
using WELRORA.Calibration;
using WELRORA.CondorSigma;
using WELRORA.CoreCondorSigma.FiducialRecognitionImpl;
using WELRORA.EasyJoysticks;
using WELRORA.LeadframeDatastructures;
using WELRORA.LightCurtain.ServiceUI;
using WELRORA.MoveApi;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

using static WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors;
using System.Threading;
using System.ComponentModel;
using System.Threading.Tasks;

namespace WELRORA.CoreCondorSigma {
  public sealed partial class CoreCondorSigma : Motherboard, ITester, IServicesForAutomation, IMoveApi, ITesterSupportForFindingFiducial, ICameraControl, ICameraControlBasic, IMoveXY, IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable, IMoveZ, ILinearMoveApi, ISimpleMoveApi, ISimplePositionApi, IWrapAroundJoystick, IRotationalMoveApi, IMoveZWithTDDetection, IMoveApiWaferMap, ITesterSupportForEditingMethods, IFindFiducialApi, IForceMeasurements, IForceReaderExtended, IForceReader, IRawForceCountReader, IGeneralControlApi, IWrapAroundMachineBusy, IRemotelyControllableBondTester, ISensorController, INotifyPropertyChanged, IWaferTableHost, ITouchdownExecution, IAtomicStepsApi, ITesterSupportForWaferLoader, ITesterEvents, IAbortRequestProvider, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, ISystemStateManager, IAnalogOutputProvider, IProgressIndicator, ISafetyOverrideWithSlowSpeedMode, IStageMover, IHasRightEdgeLeadframePositions, IBarcodeHost, IHasMaintenanceTasks, IApplyLoadProvider, IJoystickPropertyProvider, ILightController, IMasterLightProvider, IFiducialSink, IEquatable<CoreCondorSigma>, IVirtualAxesProvider, IExternalMotionPlatformEventHandler, ITouchdownDetectedEventHandler, IJoystickEventHandler, IPositionEventHandler, IPositionEventHandler2, ISafetyIssuesEventHandler, IExceptionEventHandler, IGetStagePosition, IDigitalIOProvider, IIOProvider {
    /// <summary>
    /// Returns without doing anything while the machine is moving. It throws when the operator's
    /// joystick speed level is below One. Otherwise it maps each of the eight jog directions to a
    /// linear jog on X, Y or Z, or to a rotational jog, with the sign taken from the Plus or Minus
    /// suffix.
    /// </summary>
    internal void HandleJogMove(JogMoves jogMoves) {
      if (MachineMoving) {
        return;
      }

      if (MachineParameters.OperatorJoystickSpeedLevel < OperatorJoystickSpeedLevel.One) {
        throw new JoystickControlException(string.Format("User '{0}' ({1}) does not have sufficient joystick rights", MachineParameters?.CurrentUser?.Name,
                                                                                                                          MachineParameters.OperatorJoystickSpeedLevel), SigmaInterfaceApplicationErrors.JoystickControlException);
      }

      switch (jogMoves) {
      case JogMoves.XPlus:
        LinearAxisJog(LinearAxis.X, positiveDirection: true);
        break;

      case JogMoves.XMinus:
        LinearAxisJog(LinearAxis.X, positiveDirection: false);
        break;

      case JogMoves.YPlus:
        LinearAxisJog(LinearAxis.Y, positiveDirection: true);
        break;

      case JogMoves.YMinus:
        LinearAxisJog(LinearAxis.Y, positiveDirection: false);
        break;

      case JogMoves.ZPlus:
        LinearAxisJog(LinearAxis.Z, positiveDirection: true);
        break;

      case JogMoves.ZMinus:
        LinearAxisJog(LinearAxis.Z, positiveDirection: false);
        break;

      case JogMoves.AlphaPlus:
        RotationalAxisJog(positiveDirection: true);
        break;

      case JogMoves.AlphaMinus:
        RotationalAxisJog(positiveDirection: false);
        break;

      // None is grouped with unknown values, so asking to jog in no direction throws instead of
      // being ignored.
      case JogMoves.None:
      default:
        throw new CoreCondorSigmaException(string.Format("Unhandled JogMove {0} (non fatal)", jogMoves), ApplicationErrors.UnhandledJogMove);
      }
    }

    /// <summary>
    /// Returns null when no sensor assembly is currently active.
    /// </summary>
    private ISensor GetCurrentSensor() {
      return CurrentlyActiveSensorAssembly?.Sensor;
    }

    #region IMoveXY

    /// <summary>
    /// The arguments are offsets added to the raw current position, not absolute targets. They are
    /// logged multiplied by 1e6 as µm, so they are in metres. Example: a current x of 0.0100 with
    /// xPos 0.0005 gives a target x of 0.0105. Only X and Y are enabled, and the move runs at
    /// maxVelocityWhileTesting.
    /// </summary>
    void IMoveXY.MoveXY(double xPos, double yPos) {
      Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}(xPos = {1:F1} [µm], yPos = {2:F1} [µm])",
                                                                 Utils45.GetNameOfCallingFunction(), xPos * 1e+6, yPos * 1e+6));

      Position position3D = GetPositionRaw();
      PositionWithEnabledAxes positionWithEnabledAxes = new PositionWithEnabledAxes {
        x = position3D.x + xPos,
        y = position3D.y + yPos,
        MoveX = true,
        MoveY = true
      };
      GotoPositionXY(in positionWithEnabledAxes, in position3D, in maxVelocityWhileTesting, true);
    }

    #endregion 

    #region IMoveZ

    /// <summary>
    /// Absolute Z move at the user's maximum Z speed. The overload below takes the speed from the
    /// caller.
    /// </summary>
    void IMoveZ.MoveZ(double zPos) {
      LinearAxisMoveAbsolute(LinearAxis.Z, zPos, maxVelocityUser.z);
    }

    void IMoveZ.MoveZ(double zPos, double speed) {
      LinearAxisMoveAbsolute(LinearAxis.Z, zPos, speed);
    }

    /// <summary>
    /// Always asks for a fresh reading and waits for it, instead of returning the cached Z value.
    /// </summary>
    double IFocusControlProvider.GetZPosition() {
      return GetZPosition(updateNowAndWait: true);
    }

    /// <summary>
    /// Resets the Z axis's ready event before it sends the command and does not wait. A following
    /// IMoveZ.WaitReadyPositioning therefore waits for this move to finish instead of returning on
    /// a signal left over from an earlier move. LinearAxes is indexed relative to MotionAxes.X.
    /// </summary>
    void IMoveZ.SendMoveCommand(double zPos, double speed) {
      MotionAxes motionAxes = MotionAxes.Z;
      LinearAxes[motionAxes - MotionAxes.X].WaitReadyPositioning.Reset();
      SendCommandMotionMoveAbsPositionLinear(in motionAxes, zPos, speed);
    }

    void IMoveZ.StopAllMotion() {
      StopMotion();
    }

    /// <summary>
    /// Blocks until the Z axis signals ready or the timeout passes. On a timeout it throws, and the
    /// message gives the timeout in seconds with one decimal.
    /// </summary>
    void IMoveZ.WaitReadyPositioning(TimeSpan timeout) {
      MotionAxes motionAxes = MotionAxes.Z;

      if (!LinearAxes[motionAxes - MotionAxes.X].WaitReadyPositioning.WaitOne(timeout)) {
        throw new CoreCondorSigmaException($"Timeout waiting max {timeout.TotalSeconds.ToString("F1", CultureInfo.InvariantCulture)} [s] for ReadyPositioning",
                                           ApplicationErrors.MoveTweezerAwayFromHeatSource);
      }
    }

    /// <summary>
    /// updateNowAndWait chooses between a fresh position read and the last known value.
    /// </summary>
    public double GetZPosition(bool updateNowAndWait) {
      MotionAxes axis = MotionAxes.Z;
      return LinearAxisGetPosition(axis, updateNowAndWait);
    }

    private double GetYPosition(bool updateNowAndWait) {
      MotionAxes axis = MotionAxes.Y;
      return LinearAxisGetPosition(axis, updateNowAndWait);
    }

    #endregion

    #region IInjectable methods

    public void Inject(in ISystemStateManager systemStateManager) {
      SystemStateManager = systemStateManager;
    }

    public void InjectComponentsWithStatusBar(in IList<IHasUIElementForStatusbar> componentsWithStatusBar) {
      ComponentsWithStatusBar = componentsWithStatusBar;
    }

    /// <summary>
    /// A null machine is stored but gets no handlers and leaves RemoteOnline unchanged.
    /// </summary>
    public void InjectSimpleInlineMachine(in ISimpleInlineMachine simpleInlineMachine) {
      SimpleInlineMachine = simpleInlineMachine;

      if (SimpleInlineMachine != null) {

        // Remove the handlers first to avoid duplicates
        SimpleInlineMachine.DownlineMachineIsReadyEvent -= SimpleInlineMachine_DownlineMachineIsReadyEvent;
        SimpleInlineMachine.UplineMachineHasBoardAvailableEvent -= SimpleInlineMachine_UplineMachineHasBoardAvailableEvent;

        // Now add them
        SimpleInlineMachine.UplineMachineHasBoardAvailableEvent += SimpleInlineMachine_UplineMachineHasBoardAvailableEvent;
        SimpleInlineMachine.DownlineMachineIsReadyEvent += SimpleInlineMachine_DownlineMachineIsReadyEvent;

        // RemoteOnline is also set by InjectWaferloader, so whichever of the two is called last
        // with a non-null argument decides it.
        RemoteOnline = simpleInlineMachine;
      }

    }

    /// <summary>
    /// The loader receives this instance as its bond tester, and it becomes the RemoteOnline
    /// source.
    /// </summary>
    public void InjectWaferloader(in IWaferLoader waferLoader) {
      WaferLoader = waferLoader;
      if (waferLoader != null) {
        waferLoader.InjectBondtester(this);
        RemoteOnline = waferLoader;
      }
    }

    public void InjectLoadport(ILoadport loadport) {
      Loadport = loadport;
    }

    public void InjectSecsGemUsingFablinkServiceUi(ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUi) {
      _secsGemUsingFablinkServiceUi = secsGemUsingFablinkServiceUi;
    }

    /// <summary>
    /// The loadport argument is used only when InjectLoadport has not already set one. A
    /// MEF-capable loader is initialized with this tester, the leadframe loading algorithm and the
    /// SECS/GEM service UI stored earlier, so calling InjectSecsGemUsingFablinkServiceUi afterwards
    /// leaves the loader with the earlier value. Any non-null loader also becomes Loader.
    /// </summary>
    public void InjectLeadframeLoader(ILeadframeLoader leadframeLoader
                                    , IWorkholderForLeadframes workholderForLeadframes
                                    , ILoadport loadport) {
      LeadframeLoader = leadframeLoader;
      WorkholderForLeadframes = workholderForLeadframes;
      if (Loadport == null) {
        Loadport = loadport;
      }

      if (leadframeLoader != null) {

        if (leadframeLoader is ILeadframeLoaderMef leadframeLoaderMef) {
          leadframeLoaderMef.InitializeLeadframeLoader(bondTester: this, LeadframeLoadingAlgorithm);

          leadframeLoaderMef.InitializeSecsGemUsingFablinkServiceUi(_secsGemUsingFablinkServiceUi);
        }

        Loader = LeadframeLoader;
      }
    }

    public void InjectLightCurtain(in ILightCurtainServiceUi lightCurtain) {
      LightCurtain = lightCurtain;
    }

    public void InjectClampableChuck(in IClampableChuck clampableChuck) {
      ClampableChuck = clampableChuck;
    }

    /// <summary>
    /// Null is ignored and keeps any platform set before. When the firmware lacks support, the
    /// problem is reported rather than thrown, and no platform is stored.
    /// </summary>
    public void InjectExternalMotionPlatform(in IExternalMotionPlatform externalMotionPlatform) {
      if (externalMotionPlatform == null) {
        return;
      }

      if (!HasExternalMotionPlatform()) {
        Utils.ReportError(new CoreCondorSigmaException(
                            $"Not enabling '{nameof(externalMotionPlatform)}' because DSP s.w. version '{VersionFirmware}' does not support it",
                            ApplicationErrors.ConfigurationNotRight));
        return;
      }

      this.externalMotionPlatform = externalMotionPlatform;
    }

    public void InjectSafetyControl(in ISafetyControl safetyControl) {
      SafetyControl = safetyControl;
    }

    /// <summary>
    /// Null and a second injection of the same instance do nothing. A different provider after one
    /// is already set is reported in a message box and the first one is kept. A new provider is
    /// passed to MeasurementUnit together with this instance as clamping provider. If
    /// MeasurementUnit is still null, it is not told about the provider here.
    /// </summary>
    public void InjectExternalTouchdownProvider(in IExternalTouchdownProvider externalTouchdownProvider) {

      if ((externalTouchdownProvider != null) && !externalTouchdownProvider.Equals(this.externalTouchdownProvider)) {
        if (this.externalTouchdownProvider != null) {
          Utils.ReportError(
            new ConfigurationException("externalTouchdownProvider cannot be set twice. Is it set for Sigma-sensor and for External Motion Platform?",
                                       ApplicationErrors.ConfigurationError) {
              ShowInMessageBox = true
            });
          return;
        }

        this.externalTouchdownProvider = externalTouchdownProvider;
        MeasurementUnit?.SetExternalTouchdownProvider(externalTouchdownProvider);
        IMeasurementUnit measurementUnit = MeasurementUnit;
        if (measurementUnit == null) {
          return;
        }

        // The local variable is needed because a ref argument must be an assignable variable, and
        // this is not one.
        IClampingProvider clampingProvider = this;
        measurementUnit.SetExternalClampingProvider(ref clampingProvider);
      }
    }

    /// <summary>
    /// The tool is then clamped and released by the auto clamper as well (see ClampTouchdownTool).
    /// </summary>
    public void InjectAutoClamper(ref IAutoClamperServiceUi autoClamper) {
      this.autoClamper = autoClamper;
    }

    /// <summary>
    /// With an external touchdown provider injected, the DSP is told to take its touchdowns.
    /// </summary>
    public void EnableExternalTouchdownIfConfigured() {
      if (externalTouchdownProvider != null) {
        SendCommandConfigurationEnableExternalTouchdownInterrupt(true);
      }
    }

    /// <summary>
    /// Null is ignored, so the provider injected before is kept.
    /// </summary>
    public void InjectSlowSpeedModeProvider(in ISlowSpeedModeProvider slowSpeedModeProvider) {
      if (slowSpeedModeProvider != null) {
        this.slowSpeedModeProvider = slowSpeedModeProvider;
        MeasurementUnit?.SetSlowSpeedModeProvider(slowSpeedModeProvider);
      }
    }

    public void InjectExternalProgressIndicator(in IExternalProgressIndicator externalProgressIndicator) {
      _externalProgressIndicator = externalProgressIndicator;
    }

    /// <summary>
    /// The handler is attached only when the trigger implements INotifyPropertyChanged. Otherwise
    /// the trigger is stored but no changes are observed.
    /// </summary>
    public void InjectExternalInputTrigger(in IExternalInputTrigger externalInputTrigger) {
      ExternalInputTrigger = externalInputTrigger;
      if (ExternalInputTrigger != null) {
        if (ExternalInputTrigger is INotifyPropertyChanged inotifyPropertyChanged) {
          inotifyPropertyChanged.PropertyChanged += ExternalInputTriggerWithINotifyPropertyChanged_PropertyChanged;
        }
      }
    }

    public void Inject(in IList<IPeripheral> peripherals) {
      _peripherals = peripherals;
    }

    public void Inject(IWaferTable waferTable
                      , ICleanDebris cleanDebris
                      , IHeatedCleaner heatedCleaner
                      , IWaferTableCleaner waferTableCleaner) {
      WaferTable = waferTable;
      ToolCleaner = cleanDebris;
      HeatedCleaner = heatedCleaner;
      WaferTableCleaner = waferTableCleaner;
    }

    public void Inject(IWaferPusher waferPusher, IAirValve airValve) {
      WaferPusher = waferPusher;
      AirValveImpl = airValve;
    }

    public void InjectStacklight(in IStacklight stacklight) {
      Stacklight = stacklight;
    }

    public void InjectBuzzer(in IBuzzer buzzer) {
      Buzzer = buzzer;
    }

    public void InjectBarcodeScanner(in IBarcodeScanner barcodeScanner) {
      _barcodeScanner = barcodeScanner;
    }

    public void InjectMockLeadframeHandlingModule(in IControlMockWorkholderLeadframes mockLeadframeHandlingModule) {
      this.mockLeadframeHandlingModule = mockLeadframeHandlingModule;
    }

    public void InjectTweezers(in ITweezerContainer tweezerContainer, in IList<ITweezer> tweezers) {
      this.tweezerContainer = tweezerContainer;
      _tweezers = tweezers;
    }

    /// <summary>
    /// A null sequence gives null, not an empty list. Any element whose runtime type is exactly
    /// this class is replaced by this instance, and the other elements are copied in order.
    /// Example: [another CoreCondorSigma, provider P] becomes [this, P].
    /// </summary>
    private List<IDigitalIOProvider> Sanitize(in IEnumerable<IDigitalIOProvider> digitalIOExtensions) {
      if (digitalIOExtensions == null) {
        return null;
      }

      List<IDigitalIOProvider> digitalIOProvidersNew = new List<IDigitalIOProvider>();
      foreach (IDigitalIOProvider digitalIOProvider in digitalIOExtensions) {
        if (digitalIOProvider.GetType() == GetType()) {
          digitalIOProvidersNew.Add(this);
        }
        else if (digitalIOProvider != null) {
          digitalIOProvidersNew.Add(digitalIOProvider);
        }
      }

      return digitalIOProvidersNew;
    }

    public void InjectDigitalIOExtensions(in IEnumerable<IDigitalIOProvider> digitalIOExtensions) {
      digitalIOProviders = Sanitize(digitalIOExtensions);
    }

    public void InjectAnalogIOConsumers(in IEnumerable<IAnalogOutputConsumer> analogOutputConsumers) {
      this.analogOutputConsumers = analogOutputConsumers;
    }

    public void InjectDoTriggers(in IList<IDoTrigger> doTriggers) {
      DoTriggers = doTriggers;
    }

    /// <summary>
    /// The table is wrapped so that the callback passed along can first move the stage to
    /// AbsPositionRotationTableSafe at maximum speed. It does so only when the cached Y position is
    /// greater than the safe Y position. A null table leaves RotatingTable unchanged.
    /// </summary>
    public void InjectRotatingTable(in IRotatingTable rotatingTable) {
      if (rotatingTable != null) {
        RotatingTable = new SafeRotationTable(rotatingTable, () => {
          if (GetYPosition(updateNowAndWait: false) > AbsPositionRotationTableSafe.y) {
            GotoPositionMaxSpeed(AbsPositionRotationTableSafe);
          }
        });
      }
    }

    public void InjectIKnowModuleEPTStatus(in IKnownModuleEPTStatus EPTStatus) {
      KnowModuleEptStatus = EPTStatus;
    }

    /// <summary>
    /// SatisfyImportsOnce fills this instance's MEF imports from the container and does not
    /// register for recomposition. A composition failure is handled, and the method goes on, so the
    /// trace and the API choice below still run with whatever was imported.
    /// </summary>
    public void InjectCompositionContainer(in CompositionContainer compositionContainer) {
      CompositionContainer = compositionContainer;
      try {
        AttributedModelServices.SatisfyImportsOnce(compositionContainer, this);
      } catch (CompositionException exception) {
        Utils.HandleException(exception);
      }

      Trace.WriteLine(string.Format("MEF results ({0})", GetType().Name));
      Trace.WriteLine(MEFREsults2String());

      PreferredFiducialRecognitionApi = FindPreferredFiducialRecognitionApi(FiducialRecognitionApis, Settings.Default.PreferredFiducialRecognitionImplementation);
    }

    public void Inject(in IObjectFactory objectFactory) {
      this.objectFactory = objectFactory;
    }

    public void Inject(in IMachineParameters machineParameters) {
      MachineParameters = machineParameters;
    }
    #endregion

    #region SimpleInlineMachine event handlers

    /// <summary>
    /// Only logs the ready state of the downline machine; no action is taken.
    /// </summary>
    private void SimpleInlineMachine_DownlineMachineIsReadyEvent(object sender, InlineMachineReadyEventArgs e) {
      Utils45.LogStartBackgroundTask(this, $"{Utils45.GetNameOfCallingFunction()}({nameof(e.Ready)}: {e.Ready})", nameof(SimpleInlineMachine_DownlineMachineIsReadyEvent));
    }

    /// <summary>
    /// On a rising "board available" while online and not busy, the tester signals ready, but only
    /// if no wafer is on the workholder. When availability drops while online and ready was already
    /// signalled, processing starts. Example: Available true signals ready, then Available false
    /// starts processing.
    /// </summary>
    private void SimpleInlineMachine_UplineMachineHasBoardAvailableEvent(object sender, BoardAvailableEventArgs e) {
      Utils45.LogStartBackgroundTask(this, $"{Utils45.GetNameOfCallingFunction()}({nameof(e.Available)}: {e.Available})", nameof(SimpleInlineMachine_UplineMachineHasBoardAvailableEvent));
      Trace.WriteLine($"  {nameof(OnlineRemote)} = {OnlineRemote}");

      // test has gone true and we are not doing anything
      if (e.Available && OnlineRemote && (SigmaBusy() == false)) {
        // Condor SigmaBusy needs to be false as well. It is not,
        // because of the fact that the wafer has already arrived on
        // workholder and in the workholderclamp before the test has
        // really completed and turned SigmaBusy false.
        if (WaferTable == null || !WaferTable.AnyWaferOnWorkholder) {
          SimpleInlineMachine?.SetSigmaIsReady(ready: true);
        }
        else {
          Trace.WriteLine($"  {nameof(WaferTable.AnyWaferOnWorkholder)} = {WaferTable.AnyWaferOnWorkholder}");
        }
      }
      else if (!e.Available && OnlineRemote && SimpleInlineMachine.SigmaIsReady) {
        // SigmaIsReady is true, but we are not getting handshake signal -
        // maybe it went high and low again too fast so we didn't get it
        // captured... anyway, we want to test the wafer now.
        StartProcessingWaferAsSimpleInlineMachine();
      }
    }

    /// <summary>
    /// Ready is cleared first, so a further falling edge cannot start a second run. The work runs
    /// as a long-running task, so the event handler returns at once. Exceptions are handled inside
    /// the task because nothing awaits it. A recipe is selected and executed only when the inline
    /// machine is an IRecipeSelector.
    /// </summary>
    private void StartProcessingWaferAsSimpleInlineMachine() {
      SimpleInlineMachine.SetSigmaIsReady(ready: false);
      Task.Factory
        .StartNew(() => {
                    Utils45.LogStartBackgroundTask("Clamp wafer and start processing", nameof(StartProcessingWaferAsSimpleInlineMachine));
                    try {

                      // The chuck is clamped, then the wafer pins are ejected and the wafer is
                      // held to the pins and then to the workholder. None of these steps can be
                      // cancelled.
                      ClampableChuck?.Clamp(true, CancellationToken.None);
                      if (WaferTable != null) {
                        WaferTable.EjectWaferPins();
                        WaferTable.HoldWaferToPins();
                        WaferTable.HoldWaferToWorkholder();
                      }

                      if (SimpleInlineMachine is IRecipeSelector recipeSelector) {
                        SelectRecipeForExecution(SelectAutomationRecipyBy.TestHandlerRecipeName, recipeSelector.SelectedRecipe);
                        ExchangeMetaData(SimpleInlineMachine, null, null);
                        ExecuteSelectedRecipe(SimpleInlineMachine, null);
                      }
                    } catch (Exception exception) {
                      Utils.HandleException(exception);
                    }
                  },
                  CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    #endregion

    #region Also these ones

    /// <summary>
    /// Only changes of EndTestGracefully are acted on. The measurement is stopped gracefully and
    /// the stop trigger is sent only when stopTestingOnExternalTrigger is set. DisableTesting
    /// follows the trigger value in every case, so a false value enables testing again. Exceptions
    /// are handled because the call comes from the trigger's event raiser.
    /// </summary>
    private void ExternalInputTriggerWithINotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      Utils45.LogStartBackgroundTask(functionName: nameof(ExternalInputTriggerWithINotifyPropertyChanged_PropertyChanged));
      try {
        if (e.PropertyName == nameof(ExternalInputTrigger.EndTestGracefully)) {
          if (stopTestingOnExternalTrigger && ExternalInputTrigger.EndTestGracefully) {
            SendCommandForceMeasurementsStopMeasurementGracefully();
            SendTriggerStopSignalReceived(DoTriggers);
          }

          DisableTesting = ExternalInputTrigger.EndTestGracefully;
        }
      } catch (Exception exception) {
        Utils.HandleException(exception);
      }
    }

    #endregion

    public UIElement GetUserControllMoveToRelativePositions(IAuthorizableUserControlFinder userauthorisations) {
      return new UserControlMoveToRelativePositions(this, userauthorisations);
    }

    /// <summary>
    /// The controls in this list are created without a tester instance.
    /// </summary>
    public List<IUserControlWithAuthorisations> GetUserControlsWithAuthorisations() {
      return new List<IUserControlWithAuthorisations> {
        new UserControlMoveToRelativePositions(),
        new WindowCameraControl()
      };
    }

    /// <summary>
    /// A null or empty list gives null, and an empty preference gives the first entry. Otherwise
    /// the first entry whose TypeName equals the preference exactly, case included, is returned,
    /// and the first entry if none matches. Example: [A, B] with "B" gives B, and with "C" gives A.
    /// </summary>
    private static IFiducialRecognitionApi FindPreferredFiducialRecognitionApi(IList<IFiducialRecognitionApi> fiducialRecognitionApis,
      string preferredFiducialRecognitionImplementationTypeString) {
      if (fiducialRecognitionApis.IsNullOrEmpty()) {
        return null;
      } else if (string.IsNullOrEmpty(preferredFiducialRecognitionImplementationTypeString)) {
        return fiducialRecognitionApis[0];
      }

      switch (preferredFiducialRecognitionImplementationTypeString) {
      default:
        foreach (IFiducialRecognitionApi fiducialRecognitionApi in fiducialRecognitionApis) {
          if (preferredFiducialRecognitionImplementationTypeString == fiducialRecognitionApi.TypeName) {
            return fiducialRecognitionApi;
          }
        }

        break;
      }

      return fiducialRecognitionApis[0];
    }

    /// <summary>
    /// Builds the MEF import summary for the trace, one line per member, with the name left-aligned
    /// in 23 characters. Counts are printed with two digits, for example "02". A bool is not
    /// formattable, so the D2 format is dropped and it prints as True or False.
    /// </summary>
    private string MEFREsults2String() {
      StringBuilder stringBuilder = new StringBuilder();
      const string format = "  {0,-23}: {1:D2} ({2})";
      stringBuilder.AppendLine(string.Format(format, nameof(FocusApi), FocusApi != null, FocusApi != null ? FocusApi.GetType().ToString() : "null"));
      stringBuilder.AppendLine(string.Format(format, nameof(FiducialRecognitionApis), FiducialRecognitionApis?.Count ?? 0, Utils.Types2a(FiducialRecognitionApis)));
      stringBuilder.AppendLine(string.Format(format, nameof(DoTriggers), DoTriggers?.Count ?? 0, Utils.Types2a(DoTriggers)));
      return stringBuilder.ToString();
    }

    #region Preconditions methods

    /// <summary>
    /// Throws an UpgradeException with the same error code when the software functionality config
    /// is missing and when automation with fiducial mark recognition is turned off.
    /// </summary>
    private void AssertAutomationAllowed() {
      if (functionalitySwImpl == null) {
        throw new UpgradeException("Missing sw config", ApplicationErrors.OptionalConfigFiducialMarkRecognitionNotEnabled);
      } else if (!functionalitySwImpl.AutomationWithFiducialMarkRecognition) {
        throw new UpgradeException("Automation with fiducial mark recognition has not been enabled", ApplicationErrors.OptionalConfigFiducialMarkRecognitionNotEnabled);
      }
    }

    #endregion
  }
}
