using System;
using System.Windows;
using System.Windows.Input;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Static class that pupulates the commands that can be performed in SimpleWindow.
    /// </summary>
    public static class CommandBank
    {
        /// <summary>
        /// Command to close the SimpleWindow.
        /// </summary>
        public static RoutedUICommand CloseWindow { get; private set; }

        /// <summary>
        /// The static constructor runs once before first use, so every window shares the same
        /// command and the same Alt+F4 gesture.
        /// </summary>
        static CommandBank()
        {
            //Initialize All the RoutedUICommands
            CloseWindow = new RoutedUICommand();

            //Create the keyboard input for the command
            CloseWindow.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.Alt));
        }

        /// <summary>
        /// Expects the Window itself as the CommandParameter; SimpleWindow sets it to this, and any
        /// other parameter throws on the cast.
        /// </summary>
        public static void CloseWindowExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((Window)e.Parameter).Close();      //This is the target object
        }

        //Validates if the command is valid or not
        public static void CanExecuteIfParameterIsNotNull(Object sender, CanExecuteRoutedEventArgs e)
        {
            // A null parameter disables the command; with Handled set, the result is not bubbled
            // further.
            e.CanExecute = e.Parameter != null;  //We want to skip data grid selected item which contains null item
            e.Handled = true;
        }
    }

    /// <summary>
    /// Base window that connects the close command to its keyboard gestures.
    /// </summary>
    public class SimpleWindow : Window
    {
        /// <summary>
        /// Connects the command bindings and their input gestures to this window.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            //Connect the CommandBindings
            CommandBindings.Add(new CommandBinding(CommandBank.CloseWindow, CommandBank.CloseWindowExecute, CommandBank.CanExecuteIfParameterIsNotNull));

            //Next connect the commands to input bindings supported from within framework
            foreach (CommandBinding cmdBind in CommandBindings)
            {
                // Assumes every binding holds a RoutedCommand; any other ICommand gives null here
                // and throws on InputGestures.
                RoutedCommand cmd = cmdBind.Command as RoutedCommand;
                //Check if the routed command has associated input bindings to use
                if (cmd.InputGestures.Count > 0)
                {
                    //Add the input gestures defined
                    foreach (InputGesture gesture in cmd.InputGestures)
                    {
                        // Each gesture of the command gets its own input binding, so Alt+F4 closes
                        // this window through the command.
                        InputBinding inputbind = new InputBinding(cmd, gesture);
                        //The CommandParameter must reference the control the
                        //command is being applied to. This could conceivably be
                        //a grid or another control that recieves commands from
                        //a button or menu that has the command associated.
                        inputbind.CommandParameter = this;
                        // Running this twice, on a second Loaded, adds the binding and its
                        // gestures again.
                        this.InputBindings.Add(inputbind);
                    }
                }
            }
        }
    }
}
