using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowGradingPercentage.xaml
    /// </summary>
    public partial class ViewWindowGradingPercentage : Window
    {
        /// <summary>
        /// Set only by the tester constructor. The parameterless constructor leaves it null, so OK
        /// or a digit key would throw.
        /// </summary>
        private readonly IMachineParameters _machineParameters;
        private readonly ITester _tester;
        public static event WindowGradingKeyUp WindowGradingKeyIsUp;
        protected void OnWindowGradingKeyUp(object sender, KeyEventArgs e)
        {
            if(WindowGradingKeyIsUp != null)
            {
                WindowGradingKeyIsUp(sender, e);
            }
        }

        public delegate void WindowGradingKeyUp(object sender, KeyEventArgs e);

        readonly Key[] n0_9_keys = new Key[]
        {
            Key.NumPad0,
            Key.NumPad1,
            Key.NumPad2,
            Key.NumPad3,
            Key.NumPad4,
            Key.NumPad5,
            Key.NumPad6,
            Key.NumPad7,
            Key.NumPad8,
            Key.NumPad9
        };
        readonly Key[] d0_9_keys = new Key[]
        {
            Key.D0,
            Key.D1,
            Key.D2,
            Key.D3,
            Key.D4,
            Key.D5,
            Key.D6,
            Key.D7,
            Key.D8,
            Key.D9
        };

        public ViewWindowGradingPercentage()
        {
            InitializeComponent();
        }

        public ViewWindowGradingPercentage(ITester tester) : this()
        {
            this.ShowInTaskbar = false;
            _machineParameters = SPCModel.GetMachineParameters();
            _tester = tester;
            if(_machineParameters.ResultcodePercentage != null)
            {
                // Reset to 0 first so that the next assignment counts as a change even when the
                // slider already holds the stored value.
                sliderPercentage.Value = 0;
                sliderPercentage.Value = _machineParameters.ResultcodePercentage.Value;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Casting to byte truncates any fractional slider value, for example 47.8 becomes 47.
            _machineParameters.ResultcodePercentage = (byte)sliderPercentage.Value;
            Close();
        }

        private void ViewWindowGradingPercentage_KeyUp(object sender, KeyEventArgs e)
        {
            // Digit keys typed into the text box edit the value there instead of picking a grade
            // and closing.
            if (this.textGradingPercentage.IsFocused)
                return;

            Utils45.LogFunctionCall(this);

            try
            {
                // Both arrays are indexed by the same i, so they must stay the same length and in
                // digit order.
                for (int i = 0; i <= n0_9_keys.Count() - 1; i++)
                {
                    if ((n0_9_keys[i] == e.Key) || (d0_9_keys[i] == e.Key))
                    {
                        // Digit d selects d*10 percent, for example key 7 gives 70, so only
                        // multiples of 10 from 0 to 90 are reachable this way.
                        sliderPercentage.Value = i * 10;
                        _machineParameters.ResultcodePercentage = (byte)sliderPercentage.Value;
                        // The loop continues after Close. Only one index can match a key, so the
                        // value is stored once.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

    /// <summary>
    /// In T-series machines we need to handle Z and XY joystick moves too
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooked here and removed in Window_Unloaded, so every load must be paired with an
            // unload or the handler runs twice.
            this.KeyUp += new KeyEventHandler(ViewWindowGradingPercentage_KeyUp);

            IJoystickButtonFunctionalityHandler functionalityHandler = this._tester?.GetJoystickButtonFuctionalityHandler();
            if (functionalityHandler != null)
            {
                // Saves the current joystick mapping before clearing it, so that Window_Unloaded
                // can restore it.
                functionalityHandler.RememberCurrentProgrammableJoystickFunctionality();
                functionalityHandler.ClearProgrammableCommands();

                // The joystick of WELRORA.TesterInterface.JoystickButtons has no Left, Right, Top,
                // XLeft, XRight and YRight buttons (T-series); these stay out until that joystick
                // is known.
#if JOYSTICK_WITH_LETTER_AND_ARROW_BUTTONS
                //left button OK, right button OK
                functionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Left, new RelayCommandBusyCheck(() => PerformConfirmPercentage(), "ViewWindowGradingPercentage.PerformConfirmPercentage"));
                functionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Right, new RelayCommandBusyCheck(() => PerformConfirmPercentage(), "ViewWindowGradingPercentage.PerformConfirmPercentage"));

                //top button CANCEL
                functionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Top, new RelayCommandBusyCheck(() => PerformCancel(), "ViewWindowGradingPercentage.PerformCancel")); ;

                //other buttons
                functionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.XRight, new RelayCommandBusyCheck(() => PerformGrade1(), "ViewWindowGradingPercentage.PerformGrade1")); ;
                // XLeft jumps straight to 50 percent, while XRight and YRight step down and up by
                // 10.
                functionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.XLeft, new RelayCommandBusyCheck(() => PerformGrade2(), "ViewWindowGradingPercentage.PerformGrade2")); ;
                functionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.YRight, new RelayCommandBusyCheck(() => PerformGrade3(), "ViewWindowGradingPercentage.PerformGrade3")); ;
#endif

                // The false argument is passed after all commands are registered.
                functionalityHandler.EnableJoystickButtons(false);
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate over the same method still removes the handler, because delegate
            // equality compares target and method.
            this.KeyUp -= new KeyEventHandler(ViewWindowGradingPercentage_KeyUp);

            IJoystickButtonFunctionalityHandler functionalityHandler = this._tester?.GetJoystickButtonFuctionalityHandler();
            if (functionalityHandler != null)
                functionalityHandler.RestoreCurrentProgrammableJoystickFunctionality();
        }

        /// <summary>
        /// Joystick commands are queued onto the dispatcher, so the slider and Close run on the UI
        /// thread.
        /// </summary>
        private void PerformConfirmPercentage()
        {
            TaskServices.PerformQueueInvokeDispatcherAction(
                () =>
                {
                    _machineParameters.ResultcodePercentage = (byte)sliderPercentage.Value;
                    Close();
                }
            , "ViewWindowGradingPercentage.PerformConfirmPercentage");
        }

        private void PerformCancel()
        {
            TaskServices.PerformQueueInvokeDispatcherAction(
                () =>
                {
                    Close();
                }
            , "ViewWindowGradingPercentage.PerformCancel");
        }

        private void PerformGrade1()
        {
            TaskServices.PerformQueueInvokeDispatcherAction(
                () =>
                {
                    // The guard keeps the value from going below 0. A value under 10 stays
                    // unchanged.
                    if (sliderPercentage.Value >= 10)
                        sliderPercentage.Value -= 10;
                }
            , "ViewWindowGradingPercentage.PerformGrade1");
        }

        private void PerformGrade2()
        {
            TaskServices.PerformQueueInvokeDispatcherAction(
                () =>
                {
                    sliderPercentage.Value = 50;
                }
            , "ViewWindowGradingPercentage.PerformGrade2");
        }

        private void PerformGrade3()
        {
            TaskServices.PerformQueueInvokeDispatcherAction(
                () =>
                {
                    // The guard keeps the value from going above 100. A value over 90 stays
                    // unchanged, so 95 cannot step to 100.
                    if (sliderPercentage.Value <= 90)
                        sliderPercentage.Value += 10;
                }
            , "ViewWindowGradingPercentage.PerformGrade1");
        }


    }
}
