using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Motion and joystick state are shared machine-wide, so actions wrapped here affect every
    /// control.
    /// </summary>
    public interface IGeneralControlApi: IPerformActionAroundJoystick
    {
        void StopMotion();
        bool MachineStalled { get; }
        /// <summary>
        /// Joysticks may be disabled while the action runs; the token allows the automation action
        /// to be cancelled.
        /// </summary>
        void PerformAutomationAction(Action action, bool disableJoysticks, CancellationToken cancellationToken);
        Task PerformAutomationActionAsync(Func<Task> asyncAction, bool disableJoysticks, CancellationToken cancellationToken);
        /// <summary>
        /// The wrapped action runs with the joystick enabled.
        /// </summary>
        void WrapAroundEnabledJoyStick(Action action);
        bool JoysticksEnabled { get; }
        bool JoystickControlAllowed(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);
        /// <summary>
        /// Passing wait true blocks until the change is applied.
        /// </summary>
        void EnableJoysticks(bool enabled, bool wait = false);
        void EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);
        void SetToolProtectionLimits(bool expectResistance, bool wait, string message);
        void SetMaxJoystickSpeed(WELRORA.SigmaInterfaces.OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);
        /// <summary>
        /// Special use case where all PELVILIA/speed dropdown selections are not communicated to the control making changes between specific operatorspeedRequestLevels, 
        /// so only the action itself is subject to the joystickspeed
        /// When action came from automationmodel, and has been set premier, it is best to take out all probehead protects
        /// Operator speed request level has to be restored possibly to user remote control
        /// </summary>
        void WrapAroundSetMaxJoystickSpeed(double joystickspeed, Action action);
        /// <summary>
        /// Returns the speeds in effect before the change, to be passed back to the overload below
        /// for restoring.
        /// </summary>
        IList<double> AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel);
        void AssignProperJoystickSpeeds(IList<double> previousSpeeds);
        /// <summary>
        /// The index selects the air valve; enable sets it on or off, while Toggle inverts it.
        /// </summary>
        void ApplyAirvalve(int index, bool enable);
        void ToggleAirvalve(int index);
        UIElement GetUIElementManualControl(IUserRightsEvaluator userRightsEvaluator);
        UIElement GetUIElementState(IAuthorizableUserControlFinder autorizableUserControlFinder, IUserRightsEvaluator userRightsEvaluator, IMachineParametersCamera machineParametersCamera);
        UIElement GetUIElementOptionalFeatures();
        UIElement UIElementBasicControls { get; }
        UIElement GetUIElementTesterPicture();
        UIElement GetUIElementTesterAxisSettings();
        UIElement GetUIElementTesterSpecialPositions();
    }
}
