/*
 * Forwards KeyUp events from the window that hosts an element to one command kept in a static
 * field. Registering and unregistering both run through TaskServices' dispatcher action, and the
 * handler passes each KeyEventArgs to that command's Execute.
 */
using System.Windows;
using System.Windows.Input;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Views
{
    internal static class KeyUpHelper
    {
        /// <summary>
        /// All attached windows share this field, so a later registration replaces the command for
        /// windows registered earlier as well.
        /// </summary>
        private static ICommand _keyUpCommand;

        internal static void RegisterKeyUp(object o, ICommand command)
        {
            if (o is DependencyObject dependencyObject)
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    Window w = Window.GetWindow(dependencyObject);
                    // Detaching first means a repeated registration still attaches the handler
                    // only once.
                    w.KeyUp -= Window_KeyUp;
                    w.KeyUp += Window_KeyUp;
                    _keyUpCommand = command;
                }, "RegisterKeyUp", true);
            }
        }

        internal static void UnRegisterKeyUp(object o)
        {
            if (o is DependencyObject dependencyObject)
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    Window w = Window.GetWindow(dependencyObject);
                    w.KeyUp -= Window_KeyUp;
                    _keyUpCommand = null;
                }, "UnRegisterKeyUp", true);
            }
        }

        private static void Window_KeyUp(object sender, KeyEventArgs e)
        {
            _keyUpCommand?.Execute(e);
        }
    }
}
