/*
 * Unloads a substrate and forwards tester, recipe and motion-platform requests to injected
 * collaborators. UnloadSubstrate takes the machine through its unload steps. It uses whichever of
 * WaferTable, WaferLoader, SimpleInlineMachine and ClampableChuck are present, and it finishes by
 * clearing MachineBusy. The ITester members forward each injection to a same-named method. The
 * recipe members hand every call to the IRecipeExecutionEngine stored through
 * SetAutomationExecutionEngine. The nested command classes capture a motion request's arguments
 * when they are built and apply them to an IExternalMotionPlatform when Pass is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.CondorSigma;
using WELRORA.EasyJoysticks;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
  /// <summary>
  /// Class implementing the CoreCondorSigma tester interface GenericTester.
  /// (Excluding tooling implementations, excluding digitizing data provider and excluding vacuum providers.)
  /// </summary>
  public sealed partial class CoreCondorSigma : Motherboard,IFiducialSink {

    #region WaferLoading

    /// <summary>Unload substrate from the WaferTable.</summary>
    /// <param name="recovery">This will be true when trying to remove the wafer from the waferloader stage or the chuck in case of a wafer missing on waferloader stage error.</param>
    /// <param name="explicitCommandToRecoverFromWaferLoader">This will be true when trying to remove the wafer from the waferloader stage or the chuck in case of a wafer SnapBackFailed error.</param>
    public void UnloadSubstrate(bool recovery, bool explicitCommandToRecoverFromWaferLoader) {
      Utils45.LogFunctionCall(this);
      Utils45.LogFunctionCall($"{nameof(recovery)}: {recovery}, {nameof(explicitCommandToRecoverFromWaferLoader)}: {explicitCommandToRecoverFromWaferLoader}");
      // The abort flag is reset first, so an abort left over from an earlier operation does not
      // affect this unload.
      AbortInProgress = false;
      // A default CancellationToken can never be cancelled, so the Clamp calls below cannot be
      // cancelled through this token.
      CancellationToken cancellationToken = default;
      WaferTable?.PreCheckConditionsForUnloadingAWafer();
      // If cleaning throws, the exception goes to Utils.HandleException and is not rethrown here,
      // so the unload continues after a failed cleaning.
      if (WaferCleaningEnabledAndMustBeCleanedBeforeUnloading) {
        try {
          CleanWaferOrWaferTable();
        } catch (Exception e) {
          Utils.HandleException(e, false);
        }
      }
      // The vacuum-detect abort is left unchanged on the explicit waferloader recovery path and
      // when there is no wafer table.
      if (!explicitCommandToRecoverFromWaferLoader && WaferTable != null) {
        EnableAbortOnVacuumDetectFailure(false);  // Otherwise the ResetWaferTable will fail on the RemoveRingAndOpenChuck 'wafer loss'.
      }
      Trace.WriteLine($"{nameof(OnlineRemote)} = {OnlineRemote}");
      if (WaferLoader != null) {
        // When already online-remote, the loader only moves to the robot unload position if it is
        // configured to do so. Otherwise the machine is brought online-remote before the clamp and
        // loader steps below.
        if (OnlineRemote) {
          if (WaferLoader.MoveToUnloadAutomatically) {
            GotoRobotUnloadPosition();
          }
          MachineBusy = false;
        } else {
          // IgnoreWaferPresent is saved, forced to true while going online, and restored in the
          // finally block. The loader's own setting therefore survives even if GoOnlineRemoteAsync
          // throws.
          bool ignoreWaferPresent = WaferLoader.IgnoreWaferPresent;
          WaferLoader.IgnoreWaferPresent = true;
          try {
            // This call blocks until the online-remote task completes, and its boolean result is
            // discarded. The null-forgiving operator assumes RemoteService is set whenever a
            // WaferLoader exists and the machine is not online.
            _ = RemoteService!.GoOnlineRemoteAsync(true).GetAwaiter().GetResult();
          } finally {
            WaferLoader.IgnoreWaferPresent = ignoreWaferPresent;
          }
        }
        // Clamp(false) is the counterpart of the Clamp(true) that ExecuteSelectedRecipe issues.
        // Here it runs after the online step and before the loader is asked to get ready.
        ClampableChuck?.Clamp(false, cancellationToken);
        WaferLoader?.GetReadyToUnload(recovery, explicitCommandToRecoverFromWaferLoader);
      } else if (SimpleInlineMachine != null) {
        MachineBusy = false;
        GotoRobotUnloadPosition();
        ClampableChuck?.Clamp(false, cancellationToken);
        SimpleInlineMachine.SetSigmaHasBoardAvailable(true);
      }
      // MachineBusy is cleared on every path that returns normally. An exception thrown earlier
      // leaves the flag unchanged.
      MachineBusy = false;
    }

    #endregion WaferLoading

    #region ITester
    /// <summary>
    /// Each explicit ITester member forwards its argument to the same-named class method. The in
    /// modifier passes only a read-only reference, so callers' variables cannot be reassigned. This
    /// member is the only one that passes the argument on with in.
    /// </summary>
    void ITester.InjectCompositionContainer(in CompositionContainer compositionContainer) {
      InjectCompositionContainer(in compositionContainer);
    }
    void ITester.Inject(in IObjectFactory objectFactory) {
      Inject(objectFactory);
    }
    void ITester.Inject(in IMachineParameters machineParameters) {
      Inject(machineParameters);
    }
    void ITester.InjectTweezers(in ITweezerContainer tweezerContainer, in IList<ITweezer> tweezers) {
      InjectTweezers(tweezerContainer, tweezers);
    }
    void ITester.Inject(in IList<IPeripheral> peripherals) {
      Inject(peripherals);
    }
    void ITester.Inject(in ISystemStateManager systemStateManager) {
      Inject(systemStateManager);
    }
    void ITester.InjectBuzzer(in IBuzzer buzzer) {
      InjectBuzzer(buzzer);
    }
    void ITester.InjectStacklight(in IStacklight stacklight) {
      InjectStacklight(stacklight);
    }
    void ITester.InjectBarcodeScanner(in IBarcodeScanner barcodeScanner) {
      InjectBarcodeScanner(barcodeScanner);
    }
    void ITester.InjectMockLeadframeHandlingModule(in IControlMockWorkholderLeadframes mockLeadframeHandlingModule) {
      InjectMockLeadframeHandlingModule(mockLeadframeHandlingModule);
    }
    void ITester.InjectSimpleInlineMachine(in ISimpleInlineMachine simpleInlineMachine) {
      InjectSimpleInlineMachine(simpleInlineMachine);
    }
    void ITester.InjectWaferloader(in IWaferLoader waferLoader) {
      InjectWaferloader(waferLoader);
    }
    void ITester.InjectClampableChuck(in IClampableChuck clampableChuck) {
      InjectClampableChuck(clampableChuck);
    }
    void ITester.InjectLightCurtain(in LightCurtain.ServiceUI.ILightCurtainServiceUi lightCurtain) {
      InjectLightCurtain(lightCurtain);
    }
    void ITester.InjectExternalMotionPlatform(in IExternalMotionPlatform externalMotionPlatform) {
      InjectExternalMotionPlatform(externalMotionPlatform);
    }
    void ITester.InjectSafetyControl(in ISafetyControl safetyControl) {
      InjectSafetyControl(safetyControl);
    }
    void ITester.InjectExternalTouchdownProvider(in IExternalTouchdownProvider externalTouchdownProvider) {
      InjectExternalTouchdownProvider(externalTouchdownProvider);
    }

    void ITester.InjectExternalProgressIndicator(in IExternalProgressIndicator externalProgressIndicator) {
      InjectExternalProgressIndicator(externalProgressIndicator);
    }
    void ITester.InjectSlowSpeedModeProvider(in ISlowSpeedModeProvider slowSpeedModeProvider) {
      InjectSlowSpeedModeProvider(slowSpeedModeProvider);
    }
    void ITester.InjectExternalInputTrigger(in IExternalInputTrigger externalInputTrigger) {
      InjectExternalInputTrigger(externalInputTrigger);
    }
    void ITester.InjectComponentsWithStatusBar(in IList<IHasUIElementForStatusbar> componentsWithStatusBar) {
      InjectComponentsWithStatusBar(componentsWithStatusBar);
    }
    void ITester.InjectDigitalIOExtensions(in IEnumerable<IDigitalIOProvider> digitalIOExtensions) {
      InjectDigitalIOExtensions(digitalIOExtensions);
    }
    void ITester.InjectAnalogIOConsumers(in IEnumerable<IAnalogOutputConsumer> analogOutputConsumers) {
      InjectAnalogIOConsumers(analogOutputConsumers);
    }

    void ITester.InjectDoTriggers(in IList<IDoTrigger> doTriggers) {
      InjectDoTriggers(doTriggers);
    }

    void ITester.InjectRotatingTable(in IRotatingTable rotatingTable) {
      InjectRotatingTable(rotatingTable);
    }

    void ITester.InjectIKnowModuleEPTStatus(in IKnownModuleEPTStatus EPTStatus) {
      InjectIKnowModuleEPTStatus(EPTStatus);
    }
    #endregion ITester

    #region Remoting with FabPlc

    #region KeyParameters

    /// <summary>
    /// The setter is private, so within this code only SetAutomationExecutionEngine assigns the
    /// engine. PropertyChanged is raised only when the reference actually changes, and assigning
    /// the same instance again raises nothing. The getter suppresses the nullable warning but still
    /// returns null when no engine has been set.
    /// </summary>
    public IRecipeExecutionEngine? AutomationExecutionEngine {
      get => _automationExecutionEngine!; private set {
        if (!ReferenceEquals(_automationExecutionEngine, value)) {
          _automationExecutionEngine = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// This is null when no engine has been set. Otherwise it is whatever the engine reports for
    /// the last execution.
    /// </summary>
    public string? GetRecipeExecutionResult => AutomationExecutionEngine?.GetRecipeExecutionResult();

    /// <summary>
    /// This method and the others that dereference the engine with the null-forgiving operator
    /// throw NullReferenceException if SetAutomationExecutionEngine was never called. The members
    /// using ?. do nothing, and the async members return false or an empty string.
    /// </summary>
    public void ClearAllRecipes() {
      Utils45.LogFunctionCall(this);
      AutomationExecutionEngine!.ClearAllRecipes();
    }

    public void DeleteRecipeByName(string recipeName) {
      Utils45.LogFunctionCall($"{nameof(recipeName)}: '{recipeName}'");
      AutomationExecutionEngine!.DeleteRecipeByName(recipeName);
    }

    /// <summary>
    /// This blocks the calling thread until the engine's ExchangeRemoteOnline task completes.
    /// </summary>
    public void ExchangeMetaData(IRemoteOnline remoteOnline, string formName, IDictionary<string, string>? metadata) {
      Utils45.LogFunctionCall(this);
      AutomationExecutionEngine!.ExchangeRemoteOnline(remoteOnline).GetAwaiter().GetResult();
    }

    /// <summary>
    /// The clamp and precondition calls run in a fixed order, and the engine is reached only after
    /// all four return.
    /// </summary>
    public void ExecuteSelectedRecipe(IRemoteOnline remoteOnline, IDictionary<string, string>? optionalStartParameters) {
      Utils45.LogFunctionCall(this);
      ClampableChuck?.Clamp(true, default);
      WaferTable?.CheckConditionsForExecuteRecipe(); // Checks nothing when wafertable is null: mock wafer table.
      AssertWaferPusherUp();
      AssertWaferCleanerUp();
      // The task returned by the engine's ExecuteSelectedRecipe is not awaited here, so this
      // method returns as soon as the engine call returns.
      AutomationExecutionEngine?.ExecuteSelectedRecipe(remoteOnline, optionalStartParameters);
    }

    /// <summary>
    /// This skips the clamp and precondition calls that the synchronous ExecuteSelectedRecipe
    /// makes. With no engine, &amp;&amp; short-circuits and the result is false without calling
    /// anything. ConfigureAwait(false) lets the continuation run off the caller's synchronization
    /// context.
    /// </summary>
    public async Task<bool> ExecuteSelectedRecipeAsync(IRemoteOnline remoteOnline, IDictionary<string, string>? optionalStartParameters) => AutomationExecutionEngine != null && await AutomationExecutionEngine.ExecuteSelectedRecipe(remoteOnline, optionalStartParameters).ConfigureAwait(false);

    /// <summary>
    /// With no engine this returns string.Empty instead of null. Callers cannot tell that case
    /// apart from an engine that exported an empty string.
    /// </summary>
    public async Task<string> ExportSelectedRecipe() => AutomationExecutionEngine == null ? string.Empty : await AutomationExecutionEngine.ExportSelectedRecipe().ConfigureAwait(false);

    /// <summary>
    /// This returns the engine's list as it is, and may be null per the declared type.
    /// </summary>
    public List<AutomationRecipe>? GetAutomationRecipes() {
      Utils45.LogFunctionCall(this);
      return AutomationExecutionEngine!.GetRecipes();
    }

    /// <summary>
    /// Unlike GetRecipeByName, this does not throw without an engine; it returns null.
    /// </summary>
    public List<IMethodExport>? GetKeyParameters(string recipeName) {
      Utils45.LogFunctionCall($"{nameof(recipeName)}: '{recipeName}'");
      return AutomationExecutionEngine?.GetKeyParameters(recipeName);
    }

    /// <summary>
    /// This returns the raw recipe bytes, which UploadRecipeToImport accepts back in the same
    /// byte[] form.
    /// </summary>
    public byte[] GetRecipeByName(string recipeName) {
      Utils45.LogFunctionCall($"{nameof(recipeName)}: '{recipeName}'");
      return AutomationExecutionEngine!.GetRecipeByName(recipeName);
    }

    /// <summary>
    /// Without an engine, pausing and resuming are silent no-ops.
    /// </summary>
    public void PauseSelectedRecipe(IRemoteOnline remoteOnline) => AutomationExecutionEngine?.PauseSelectedRecipe(remoteOnline);

    public void ResumeSelectedRecipe(IRemoteOnline remoteOnline) => AutomationExecutionEngine?.ResumeSelectedRecipe(remoteOnline);

    /// <summary>
    /// The selection criterion is interpreted according to selectAutomationRecipyBy. Both values
    /// are logged with this type's name before the engine is called.
    /// </summary>
    public void SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium) {
      Utils45.LogFunctionCall($"{nameof(selectAutomationRecipyBy)}: {selectAutomationRecipyBy}, {nameof(selectionCriterium)}: '{selectionCriterium}'", GetType());
      AutomationExecutionEngine!.SelectRecipeForExecution(selectAutomationRecipyBy, selectionCriterium);
    }

    /// <summary>
    /// Setting the engine through the property raises PropertyChanged when it is a new instance.
    /// </summary>
    public void SetAutomationExecutionEngine(IRecipeExecutionEngine automationExecutionEngine) => AutomationExecutionEngine = automationExecutionEngine;

    /// <summary>
    /// This returns false when no engine is set. Otherwise it returns the engine's own stop result.
    /// </summary>
    public async Task<bool> StopSelectedRecipe(IRemoteOnline remoteOnline, string message) => AutomationExecutionEngine != null && await AutomationExecutionEngine.StopSelectedRecipe(remoteOnline, message).ConfigureAwait(false);

    /// <summary>
    /// recipeName may be null, and it is passed to the engine unchanged.
    /// </summary>
    public void StoreRecipe(string fileName, string? recipeName) {
      Utils45.LogFunctionCall($"{nameof(fileName)}: '{fileName}', {nameof(recipeName)}: '{recipeName}'");
      AutomationExecutionEngine!.StoreRecipe(fileName, recipeName);
    }
    /// <summary>
    /// The upload size is logged before the engine check. So a call with no engine still logs the
    /// byte count and then returns false.
    /// </summary>
    public async Task<bool> UploadRecipeToImport(string recipeName, byte[] recipe) {
      Utils45.LogFunctionCall($"{nameof(recipeName)}: '{recipeName}', {recipe.Length} [bytes]");
      return AutomationExecutionEngine != null && await AutomationExecutionEngine.UploadRecipeToImport(recipeName, recipe).ConfigureAwait(false);
    }

    #endregion KeyParameters

    #endregion Remoting with FabPlc

    #region StateMachines

    #region ExternalMotionPlatformStateMachine
        
    private class RequestPositionCommand : IExternalMotionPlatformCommand {
      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) { }
    }

    /// <summary>
    /// This is the first half of a two-step relative move. It only hands axis, distance and speed
    /// to the platform, and ExecuteMoveRelativeCommand triggers the prepared move for the same
    /// axis. If the axis is not homed, the owner's HandleMustBeHomedException is told which axis
    /// failed. The bare throw then rethrows the same exception with its stack intact.
    /// </summary>
    private class PrepareMoveRelativeCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly double distance;
      private readonly double speed;

      public PrepareMoveRelativeCommand(ExternalMotionPlatformMotionAxes motionAxis, double distance, double speed) {
        this.motionAxis = motionAxis;
        this.distance = distance;
        this.speed = speed;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        try {
          externalMotionPlatform.PrepareMoveRelPosition(motionAxis, distance, speed);
        } catch (MustBeHomedException) {
          coreCondorSigma.HandleMustBeHomedException(motionAxis);
          throw;
        }
      }
    }

    /// <summary>
    /// This triggers the relative move that was previously prepared for this axis. A
    /// MustBeHomedException is reported per axis and rethrown, as in the prepare step.
    /// </summary>
    private class ExecuteMoveRelativeCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;

      public ExecuteMoveRelativeCommand(ExternalMotionPlatformMotionAxes motionAxis) {
        this.motionAxis = motionAxis;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        try {
          externalMotionPlatform.ExecuteMoveRelPosition(motionAxis);
        } catch (MustBeHomedException) {
          coreCondorSigma.HandleMustBeHomedException(motionAxis);
          throw;
        }
      }
    }
    /// <summary>
    /// This prepares a linear absolute move to targetPosition at the given speed.
    /// ExecuteMoveAbsolutePositionLinearCommand later starts it for the same axis.
    /// </summary>
    private class PrepareMoveAbsolutePositionLinearCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly double targetPosition;
      private readonly double speed;

      public PrepareMoveAbsolutePositionLinearCommand(ExternalMotionPlatformMotionAxes motionAxis, double targetPosition, double speed) {
        this.motionAxis = motionAxis;
        this.targetPosition = targetPosition;
        this.speed = speed;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        try {
          externalMotionPlatform.PrepareMoveAbsPositionLinear(motionAxis, targetPosition, speed);
        } catch (MustBeHomedException) {
          coreCondorSigma.HandleMustBeHomedException(motionAxis);
          throw;
        }
      }
    }
    /// <summary>
    /// This prepares a rotational absolute move. On MustBeHomedException it calls
    /// SetHomingStateP(false) instead of the per-axis HandleMustBeHomedException, and then
    /// rethrows.
    /// </summary>
    private class PrepareMoveAbsolutePositionRotationalCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly double targetPosition;
      private readonly double speed;

      public PrepareMoveAbsolutePositionRotationalCommand(ExternalMotionPlatformMotionAxes motionAxis, double targetPosition, double speed) {
        this.motionAxis = motionAxis;
        this.targetPosition = targetPosition;
        this.speed = speed;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        try {
          externalMotionPlatform.PrepareMoveAbsPositionRotational(motionAxis, targetPosition, speed);
        } catch (MustBeHomedException) {
          coreCondorSigma.SetHomingStateP(false);
          throw;
        }
      }
    }
    /// <summary>
    /// This starts the previously prepared absolute move for this axis through
    /// ExecuteMoveAbsPosition. A MustBeHomedException is reported per axis and rethrown.
    /// </summary>
    private class ExecuteMoveAbsolutePositionLinearCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;

      public ExecuteMoveAbsolutePositionLinearCommand(ExternalMotionPlatformMotionAxes motionAxis) {
        this.motionAxis = motionAxis;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        try {
          externalMotionPlatform.ExecuteMoveAbsPosition(motionAxis);
        } catch (MustBeHomedException) {
          coreCondorSigma.HandleMustBeHomedException(motionAxis);
          throw;
        }
      }
    }

    /// <summary>
    /// Stop has no exception handling, so any platform exception reaches the caller unchanged.
    /// </summary>
    private class StopCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;

      public StopCommand(ExternalMotionPlatformMotionAxes motionAxis) {
        this.motionAxis = motionAxis;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.Stop(motionAxis);
      }
    }

    /// <summary>
    /// The blocked direction is left for the platform to determine from the axis's last motion.
    /// BlockAxisInDirectionCommand below names the direction explicitly.
    /// </summary>
    private class BlockAxisInLastDirectionCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;

      public BlockAxisInLastDirectionCommand(ExternalMotionPlatformMotionAxes motionAxis) {
        this.motionAxis = motionAxis;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.BlockAxisInLastDirection(motionAxis);
      }
    }
    /// <summary>
    /// This blocks motion of one axis in the explicitly given direction, forwarding both values
    /// unchanged.
    /// </summary>
    private class BlockAxisInDirectionCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly ExternalMotionPlatformMotionDirection motionDirection;

      public BlockAxisInDirectionCommand(ExternalMotionPlatformMotionAxes motionAxis, ExternalMotionPlatformMotionDirection motionDirection) {
        this.motionAxis = motionAxis;
        this.motionDirection = motionDirection;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.BlockAxisInDirection(motionAxis, motionDirection);
      }
    }
    /// <summary>
    /// This only asks the platform to start homing the axis. Unlike the move commands, it does not
    /// catch MustBeHomedException or notify the owner.
    /// </summary>
    private class StartHomingCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;

      public StartHomingCommand(ExternalMotionPlatformMotionAxes motionAxis) {
        this.motionAxis = motionAxis;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.StartHoming(motionAxis);
      }
    }
    /// <summary>
    /// One flag switches joystick mapping for the whole platform. ExecuteEnableJoysticksAxisCommand
    /// does the same for a single axis.
    /// </summary>
    private class ExecuteEnableJoysticksCommand : IExternalMotionPlatformCommand {
      private readonly bool enable;

      public ExecuteEnableJoysticksCommand(bool enable) {
        this.enable = enable;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.EnableJoystickMapping(enable);
      }
    }

    /// <summary>
    /// This enables or disables joystick control for one axis, independently of the platform-wide
    /// mapping command.
    /// </summary>
    private class ExecuteEnableJoysticksAxisCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly bool enable;

      public ExecuteEnableJoysticksAxisCommand(ExternalMotionPlatformMotionAxes motionAxis, bool enable) {
        this.motionAxis = motionAxis;
        this.enable = enable;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.EnableJoystickAxis(motionAxis, enable);
      }
    }
    /// <summary>
    /// This subscribes or unsubscribes to joystick input for the given axis, depending on the
    /// enable flag.
    /// </summary>
    private class SubscribeJoystickInputCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly bool enable;

      public SubscribeJoystickInputCommand(ExternalMotionPlatformMotionAxes motionAxis, bool enable) {
        this.motionAxis = motionAxis;
        this.enable = enable;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.SubscribeToJoystickInput(motionAxis, enable);
      }
    }
    /// <summary>
    /// This sets the joystick velocity limit for one axis. The value is forwarded as-is, with no
    /// range check here.
    /// </summary>
    private class SetMaxVelocityJoystickCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly double maxVelocity;

      public SetMaxVelocityJoystickCommand(ExternalMotionPlatformMotionAxes motionAxis, double maxVelocity) {
        this.motionAxis = motionAxis;
        this.maxVelocity = maxVelocity;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.SetMaxVelocityJoystick(motionAxis, maxVelocity);
      }
    }
    /// <summary>
    /// The home-position offset for the axis is passed to the platform unchanged.
    /// </summary>
    private class SetHomePositionOffsetCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly double homePosOffset;

      public SetHomePositionOffsetCommand(ExternalMotionPlatformMotionAxes motionAxis, double homePosOffset) {
        this.motionAxis = motionAxis;
        this.homePosOffset = homePosOffset;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.SetHomePositionOffset(motionAxis, homePosOffset);
      }
    }
    /// <summary>
    /// This switches the servo controller of one axis on or off. The owner is not involved, and
    /// exceptions propagate.
    /// </summary>
    private class EnableServoControllerCommand : IExternalMotionPlatformCommand {
      private readonly ExternalMotionPlatformMotionAxes motionAxis;
      private readonly bool enable;

      public EnableServoControllerCommand(ExternalMotionPlatformMotionAxes motionAxis, bool enable) {
        this.motionAxis = motionAxis;
        this.enable = enable;
      }

      public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma) {
        externalMotionPlatform.EnableServoController(motionAxis, enable);
      }
    }
    #endregion ExternalMotionPlatformStateMachine

    #endregion StateMachines
  }
}
