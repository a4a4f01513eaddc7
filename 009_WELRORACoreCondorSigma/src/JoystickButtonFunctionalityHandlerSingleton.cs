using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Singleton that handles functionality of joystick commands.
    /// Note:If we ever want a singleton free approach then we have to turn this class into
    /// and ICoreApp implementation.
    /// </summary>
    public sealed class JoystickButtonFunctionalityHandlerSingleton : SimpleINotifyPropertyChangedImplementation, IJoystickButtonFunctionalityHandler
    {
        /// <summary>
        /// The singleton instance
        /// </summary>
        public static JoystickButtonFunctionalityHandlerSingleton Instance { get; } = new JoystickButtonFunctionalityHandlerSingleton();

        #region Fields

        /// <summary>
        /// Buttons in this array keep their pressed command through ClearProgrammableCommands and
        /// AddOrAdjustProgrammableCommand, and still fire when only the always-handled set is
        /// enabled. Null means no button is always handled.
        /// </summary>
        private JoystickButtons[] _alwayshandledbuttons;
        private IDictionary<JoystickButtons, ICommand> joystickCommandsWhenButtonPressed;
        /// <summary>
        /// Never snapshotted or restored: RememberCurrentProgrammableJoystickFunctionality only
        /// copies the pressed map, so released commands survive every restore unchanged.
        /// </summary>
        private readonly IDictionary<JoystickButtons, ICommand> joystickCommandsWhenButtonReleased;

        /// <summary>
        /// Boolean to indicate whether joystick is enable or not
        /// </summary>
        private bool _allJoystickButtonsEnabled;

        /// <summary>
        /// Boolean to indicate whether application wide joystick is enable or not
        /// </summary>
        private bool _allwaysHandledJoystickButtonsEnabled;

        #endregion

        /// <summary>
        /// Gets a value indicating whether programmable commands are allow or not
        /// </summary>
        public bool AllJoystickButtonsEnabled
        {
            get => _allJoystickButtonsEnabled;
            private set
            {
                if (_allJoystickButtonsEnabled != value)
                {
                    _allJoystickButtonsEnabled = value;
                    OnPropertyChanged(nameof(AllJoystickButtonsEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether application wide commands are allow or not
        /// </summary>
        public bool AllwaysHandledJoystickButtonsEnabled
        {
            get => _allwaysHandledJoystickButtonsEnabled;
            set
            {
                if (_allwaysHandledJoystickButtonsEnabled != value)
                {
                    _allwaysHandledJoystickButtonsEnabled = value;
                    OnPropertyChanged(nameof(AllwaysHandledJoystickButtonsEnabled));
                }
            }
        }

        /// <summary>
        /// Each Remember pushes a copy of the pressed map, and each Restore pops one, so calls
        /// nest. Restoring more often than remembering is a no-op.
        /// </summary>
        private readonly Stack<IDictionary<JoystickButtons, ICommand>> _rememberedcommands = new Stack<IDictionary<JoystickButtons, ICommand>>();

        private JoystickButtonFunctionalityHandlerSingleton()
        {
            joystickCommandsWhenButtonPressed = new Dictionary<JoystickButtons, ICommand>();
            joystickCommandsWhenButtonReleased = new Dictionary<JoystickButtons, ICommand>();

        }

        /// <summary>
        /// remembers buttons that are handled all the time
        /// </summary>
        public void SetButtonsHandledAlways(JoystickButtons[] alwayshandledbuttons)
        {
            _alwayshandledbuttons = alwayshandledbuttons;
        }

        #region public methods

        /// <summary>
        /// Remembers current joystick buttons functionality so that it can be restored at a later stage using
        /// RestoreCurrentProgrammableJoystickFunctionality.
        /// </summary>
        public void RememberCurrentProgrammableJoystickFunctionality()
        {
            // A copy is pushed rather than the live map, so later AddOrAdjust or Clear calls on
            // the current map cannot alter the snapshot.
            _rememberedcommands.Push(new Dictionary<JoystickButtons, ICommand>(joystickCommandsWhenButtonPressed));
        }

        /// <summary>
        /// Restores current joystick buttons functionality if it was previously remembered; no effect if nothing has been remembered.
        /// </summary>
        public void RestoreCurrentProgrammableJoystickFunctionality()
        {
            if (_rememberedcommands?.Count > 0)
            {
                var tmp = _rememberedcommands.Pop();
                // The popped snapshot is applied even when it is empty, so commands added in
                // between are dropped.
                if (tmp != null)
                {
                    joystickCommandsWhenButtonPressed = tmp;
                }
            }
        }

        ///<summary>
        ///Disables joystick buttons.
        ///</summary>
        public void DisableJoystickButtons(bool disableAlwaysHandledButonsAlso)
        {
            AllJoystickButtonsEnabled = false;
            // Passing false leaves the always-handled buttons enabled, so they keep firing while
            // the others are off.
            AllwaysHandledJoystickButtonsEnabled = !disableAlwaysHandledButonsAlso;
        }

        ///<summary>
        ///Enables joystick buttons.
        ///</summary>
        public void EnableJoystickButtons(bool enableAlwaysHandledButtonsOnly)
        {
            AllwaysHandledJoystickButtonsEnabled = true;
            // The always-handled set is always turned on here; true leaves the rest off, false
            // turns everything on.
            AllJoystickButtonsEnabled = !enableAlwaysHandledButtonsOnly;
        }

        ///<summary>
        ///Calls the action with all joystick buttons disabled and restores the previous enabled state afterwards.
        ///</summary>
        public void WrapAroundJoysticksButtonsDisabledForTestScreen(Action action)
        {
            // Both flags are captured before clearing them, so nested wraps restore the outer
            // state, not simply "enabled".
            var oldAlwaysHandledButtonsEnabled = AllwaysHandledJoystickButtonsEnabled;
            var oldJoystickButtonsEnabled = AllJoystickButtonsEnabled;
            try
            {
                AllwaysHandledJoystickButtonsEnabled = false;
                AllJoystickButtonsEnabled = false;
                action.Invoke();
            }
            finally
            {
                AllwaysHandledJoystickButtonsEnabled = oldAlwaysHandledButtonsEnabled;
                AllJoystickButtonsEnabled = oldJoystickButtonsEnabled;
            }
        }

        /// <summary>
        /// Asynchronous version of WrapAroundJoysticksButtonsDisabledForTestScreen
        /// </summary>
        public async Task WrapAroundJoysticksButtonsDisabledForTestScreenAsync(Func<Task> action)
        {
            var oldAlwaysHandledButtonsEnabled = AllwaysHandledJoystickButtonsEnabled;
            var oldJoystickButtonsEnabled = AllJoystickButtonsEnabled;
            try
            {
                AllwaysHandledJoystickButtonsEnabled = false;
                AllJoystickButtonsEnabled = false;
                // With ConfigureAwait(false) the finally block may run off the UI thread, so the
                // PropertyChanged events it raises can arrive on a worker thread.
                await action.Invoke().ConfigureAwait(false);
            }
            finally
            {
                AllwaysHandledJoystickButtonsEnabled = oldAlwaysHandledButtonsEnabled;
                AllJoystickButtonsEnabled = oldJoystickButtonsEnabled;
            }
        }

        ///<summary>
        ///Calls the action and ensures that the joystick commands are the same afterwards as before
        ///</summary>
        public void WrapAroundRememberingProgrammableJoystickCommands(Action action)
        {
            RememberCurrentProgrammableJoystickFunctionality();
            try
            {
                action.Invoke();
            }
            finally
            {
                // Runs even if the action throws, so a failing action cannot leave its temporary
                // commands in place.
                RestoreCurrentProgrammableJoystickFunctionality();
            }
        }

        /// <summary>
        /// Adds or adjust commands when button is pressed
        /// </summary>
        public void AddOrAdjustButtonPressedCommand(JoystickButtons btn, ICommand command)
        {
            ICommand tmp;
            // Same effect as assigning through the indexer; a null command is stored and later
            // skipped at execution.
            if (joystickCommandsWhenButtonPressed.TryGetValue(btn, out tmp))
            {
                joystickCommandsWhenButtonPressed[btn] = command;
            }
            else
            {
                joystickCommandsWhenButtonPressed.Add(btn, command);
            }
        }

        /// <summary>
        /// Adds or adjust commands when button is released
        /// </summary>
        public void AddOrAdjustButtonReleasedCommand(JoystickButtons btn, ICommand command)
        {
            ICommand tmp;
            if (joystickCommandsWhenButtonReleased.TryGetValue(btn, out tmp))
            {
                joystickCommandsWhenButtonReleased[btn] = command;
            }
            else
            {
                joystickCommandsWhenButtonReleased.Add(btn, command);
            }
        }

        /// <summary>
        /// Adds or adjust commands which are programmable
        /// </summary>
        public void AddOrAdjustProgrammableCommand(JoystickButtons btn, ICommand command)
        {
            // Requests for always-handled buttons are silently ignored, so their commands can only
            // be changed through AddOrAdjustButtonPressedCommand.
            if (!(_alwayshandledbuttons?.Contains(btn) == true))
            {
                AddOrAdjustButtonPressedCommand(btn, command);
            }
        }

        /// <summary>
        /// Clears programmable commands
        /// </summary>
        public void ClearProgrammableCommands()
        {
            Utils45.LogFunctionCall(this);
            // Goes through every enum value instead of the map's keys so that removing entries
            // does not modify the dictionary while it is being enumerated.
            foreach (var jb in Enum.GetValues(typeof(JoystickButtons)).Cast<JoystickButtons>())
            {
                if (!(_alwayshandledbuttons?.Contains(jb) == true))
                {
                    joystickCommandsWhenButtonPressed.Remove(jb);
                }
            }
        }

        /// <summary>
        /// Handles command when a joystick button was released
        /// </summary>
        public void HandleButtonReleasedCommand(JoystickButtons btn)
        {
            Utils45.LogFunctionCall($"{nameof(btn)}: {btn}");
            // When all buttons are enabled, any button fires. Otherwise only buttons in the
            // always-handled set fire, and only while that set is enabled.
            if (AllJoystickButtonsEnabled)
            {
                HandleButtonReleasedCommandFunctionality(btn);
            }
            else if (AllwaysHandledJoystickButtonsEnabled && _alwayshandledbuttons?.Contains(btn) == true)
            {
                HandleButtonReleasedCommandFunctionality(btn);
            }
        }

        /// <summary>
        /// Handles command when joystick button was pressed
        /// </summary>
        public void HandleJoystickButtonPressedCommand(JoystickButtons btn)
        {
            Utils45.LogFunctionCall($"{nameof(btn)}: {btn}");
            if (AllJoystickButtonsEnabled)
            {
                HandleButtonPressedCommandFunctionality(btn);
            }
            else if (AllwaysHandledJoystickButtonsEnabled && _alwayshandledbuttons?.Contains(btn) == true)
            {
                HandleButtonPressedCommandFunctionality(btn);
            }
        }

        #endregion

        #region private methods

        private void HandleButtonReleasedCommandFunctionality(JoystickButtons btn)
        {
            Utils45.LogFunctionCall($"{nameof(btn)}: {btn}");
            if (joystickCommandsWhenButtonReleased.TryGetValue(btn, out var command))
            {
                // The command runs as a separate task, so this call returns before the command
                // finishes, and a press and its release can run out of order.
                TaskServices.RunTask($"HandleButtonReleasedCommand for {btn}", () =>
                    command?.Execute(btn));
            }
        }

        private void HandleButtonPressedCommandFunctionality(JoystickButtons btn)
        {
            Utils45.LogFunctionCall($"{nameof(btn)}: {btn}");
            if (joystickCommandsWhenButtonPressed.TryGetValue(btn, out var command))
            {
                TaskServices.RunTask($"HandleButtonPressedCommandFunctionality for {btn}", () =>
                    command?.Execute(btn));
            }
        }
        #endregion
    }
}
