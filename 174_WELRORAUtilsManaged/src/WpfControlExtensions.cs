using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Extensions for WPF
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces ")]
    public static class WpfControlExtensions
    {
        /// <summary>
        /// Queue for invoking a task
        /// </summary>
        /// <param name="action">Function to execute</param>
        /// <returns>Last enqueued dispatcher operation</returns>
        public static DispatcherOperation QueueInvoke(Action action)
        {
            // Returns null when there is no Application or dispatcher, so nothing is queued and a
            // caller has nothing to await. Background priority runs after pending input and
            // rendering.
            return Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Background, action);
        }

        /// <summary>
        /// Queue for invoking a task
        /// </summary>
        /// <param name="ctl">Calling DispatcherObject instance.</param>
        /// <param name="action">Function to execute</param>
        /// <returns>Last enqueued dispatcher operation</returns>
        public static DispatcherOperation QueueInvoke(this DispatcherObject ctl, Action action)
        {
            // A null control or dispatcher yields null and the action is dropped.
            return ctl?.Dispatcher?.BeginInvoke(DispatcherPriority.Background, action);
        }

        /// <summary>
        /// Queue for invoking a task
        /// </summary>
        /// <param name="ctl">Calling DispatcherObject instance.</param>
        /// <param name="action">Function to execute</param>
        /// <param name="priority">execution priority</param>
        /// <returns>Last enqueued dispatcher operation</returns>
        public static DispatcherOperation QueueInvoke(this DispatcherObject ctl, Action action, DispatcherPriority priority)
        {
            // Same as above, but the caller picks the priority, for example Send to run ahead of
            // queued work.
            return ctl?.Dispatcher?.BeginInvoke(priority, action);
        }

        /// <summary>
        /// Invokes within UI thread.
        /// </summary>
        /// <param name="action">The action.</param>
        public static void Invoke(Action action)
        {
            // Blocks the calling thread until the action has run. It does nothing when there is no
            // Application.
            Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Background, action);
        }

        /// <summary>
        /// Invokes within UI thread.
        /// </summary>
        /// <param name="action">The asynchronous function to start.</param>
        /// <returns>Task completing when the function has been started in UI thread.</returns>
        public static async Task InvokeAsync(Func<Task> action)
        {
            // Unlike the other helpers, this one requires Application.Current. Awaiting the
            // operation yields the function's task without awaiting it, so it completes once the
            // function has returned its task.
            await Application.Current.Dispatcher.InvokeAsync(action, DispatcherPriority.Background);
        }

        /// <summary>
        /// Execute an action in UI thread context.
        /// </summary>
        /// <param name="ctl">Calling DispatcherObject instance.</param>
        /// <param name="action">Delegate.</param>
        public static void Invoke(this DispatcherObject ctl, Action action)
        {
            ctl?.Dispatcher?.Invoke(DispatcherPriority.Background, action);
        }

        /// <summary>
        /// Gets the window the controlled in is located, thread independent.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <returns>The parent's window.</returns>
        public static Window GetParentWindowThreadIndependent(DependencyObject dependencyObject)
        {
            // On the owning thread the window is looked up directly; from any other thread the
            // call is marshalled synchronously.
            if (dependencyObject.Dispatcher.CheckAccess())
            {
                return Window.GetWindow(dependencyObject);
            }
            Window window = null;
            ((DispatcherObject)dependencyObject).Invoke(() => { window = Window.GetWindow(dependencyObject); });
            // Null when the object is not inside a window.
            return window;
        }

        /// <summary>
        /// Shuts down the application in UI thread context.
        /// </summary>
        public static void ShutDownInUIThread()
        {
            Trace.WriteLine(MethodBase.GetCurrentMethod().Name);
            // Blocks until Shutdown has been called on the UI thread. An exception is handled
            // there and not rethrown to the caller.
            Invoke(() =>
            {
                try
                {
                    Application.Current.Shutdown();
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
            });
        }

        /// <summary>
        /// Validates a Thickness value.
        /// </summary>
        /// <param name="value">value to validate</param>
        /// <returns>0 if we have NaN, otherwise the value</returns>
        public static double ValidateThicknessComponent(double value) => double.IsNaN(value) ? 0.0 : value;
    }
}
