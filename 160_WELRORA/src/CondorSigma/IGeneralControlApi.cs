/*
 * Gathers machine-wide control: stopping motion and reading stall state, joystick enabling and
 * speed limits, tool protection limits, air valves, and factories for the WPF elements that show
 * control and state. It also inherits the joystick-wrapping, busy-wrapping and abort contracts, so
 * a single implementation answers for all of these.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
  public interface IGeneralControlApi : IPerformActionAroundJoystick, IWrapAroundMachineBusy, IWrapAroundJoystick, IAbortable
  {
    void StopMotion();

    bool MachineStalled { get; }

    /// <summary>
    /// Step 1: Disable axis control;
    /// Step 2: execute automation action
    /// Step 2: release joysticks control
    /// </summary>
    void PerformAutomationAction(Action action, bool disableJoysticks, CancellationToken cancellationToken);

    /// <summary>
    /// if joystick function is disabled, the action we be ignored.
    /// </summary>
    void WrapAroundEnabledJoyStick(Action action);

    bool JoysticksEnabled { get; }
    bool JoystickControlAllowed(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);
    /// <summary>
    /// With wait left at its default of false, a caller cannot count on the joysticks having
    /// changed state when the call returns.
    /// </summary>
    void EnableJoysticks(bool enabled, bool wait = false);
    void EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);
    void SetToolProtectionLimits(bool expectResistance, bool wait, string message);
    void SetMaxJoystickSpeed(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);

    void WrapAroundSetMaxJoystickSpeed(double joystickspeed, Action action);
    /// <summary>
    /// The returned list has the same type as the previousSpeeds parameter of the overload below,
    /// so a caller can keep it and hand it back later.
    /// </summary>
    IList<double> AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);
    void AssignProperJoystickSpeeds(IList<double> previousSpeeds);

    void ApplyAirvalve(int index, bool enable);
    void ToggleAirvalve(int index);

    /// <summary>
    /// Some factories take rights evaluators or finders, so the element they build depends on the
    /// current user's rights.
    /// </summary>
    UIElement GetUIElementManualControl(IUserRightsEvaluator userRightsEvaluator);
    UIElement GetUIElementState(IAuthorizableUserControlFinder autorizableUserControlFinder, IUserRightsEvaluator userRightsEvaluator, IMachineParametersCamera machineParametersCamera);
    UIElement GetUIElementOptionalFeatures();
    UIElement UIElementBasicControls { get; }
    UIElement GetUIElementTesterPicture();
    UIElement GetUIElementTesterAxisSettings();
    UIElement GetUIElementTesterSpecialPositions();
  }
}
