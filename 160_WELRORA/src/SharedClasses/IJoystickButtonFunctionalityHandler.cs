/*
 * Manages the commands assigned to programmable joystick buttons and the enabling of the buttons.
 * The programmable assignments can be remembered and restored, set per button or cleared. The
 * WrapAround members take an action to run under those conditions, in both synchronous and
 * task-returning forms.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.TesterInterface;

namespace WELRORA.SharedClasses
{
    public interface IJoystickButtonFunctionalityHandler
    {
        void RememberCurrentProgrammableJoystickFunctionality();
        void RestoreCurrentProgrammableJoystickFunctionality();
        void WrapAroundRememberingProgrammableJoystickCommands(Action action);
        void AddOrAdjustProgrammableCommand(JoystickButtons btn, ICommand command);
        void ClearProgrammableCommands();
        
        bool AllJoystickButtonsEnabled { get; }
        /// <summary>
        /// The flag extends disabling to the always-handled buttons. On enable, the flag restricts
        /// enabling to those buttons only.
        /// </summary>
        void DisableJoystickButtons(bool disableAlwaysHandledButonsAlso);
        void EnableJoystickButtons(bool enableAlwaysHandledButtonsOnly);
        void WrapAroundJoysticksButtonsDisabledForTestScreen(Action action);
        Task WrapAroundJoysticksButtonsDisabledForTestScreenAsync(Func<Task> action);
    }
}
