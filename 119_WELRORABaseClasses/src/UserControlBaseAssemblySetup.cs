using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.UtilsManaged;

namespace WELRORA.BaseClasses
{
    /// <summary>
    /// The row of one set-up step (the IProductionTask in DataContext): done mark, description and
    /// a button that executes the step. While the step runs the busy indicator is set, and the step
    /// is initialized again afterwards so the done mark shows the result.
    /// </summary>
    public class UserControlBaseAssemblySetup : UserControl
    {
        public IBusyIndicator BusyIndicator { get; set; }

        public UserControlBaseAssemblySetup()
        {
            // The check box is disabled and bound one way, so the done mark only shows the task's
            // state.
            var isDone = new CheckBox { IsEnabled = false, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };
            isDone.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(IProductionTask.IsDone)) { Mode = BindingMode.OneWay });

            var description = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };
            description.SetBinding(TextBlock.TextProperty, new Binding(nameof(IProductionTask.Description)) { Mode = BindingMode.OneWay });

            var execute = new Button { Content = "Execute", Margin = new Thickness(2), MinWidth = 70 };
            execute.Click += btnExecute_Click;

            var panel = new DockPanel();
            DockPanel.SetDock(isDone, Dock.Left);
            DockPanel.SetDock(execute, Dock.Right);
            panel.Children.Add(isDone);
            panel.Children.Add(execute);
            // The description is added last so the DockPanel gives it the room left between the
            // check box and the button.
            panel.Children.Add(description);
            Content = panel;
        }

        private async void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            var task = DataContext as IProductionTask;
            if (task == null)
            {
                return;
            }

            // The window is looked up here on the UI thread, before Task.Run, because a WPF
            // element may not be read from the worker thread.
            var parentWindow = Window.GetWindow(this);
            var button = (Button)sender;
            // The button stays disabled while the step runs, so one click cannot start the step
            // twice.
            button.IsEnabled = false;
            if (BusyIndicator != null)
            {
                BusyIndicator.Busy = true;
            }
            try
            {
                await Task.Run(() =>
                {
                    task.Execute(parentWindow);
                    // Initialize runs only if Execute did not throw, so after a failure the done
                    // mark is not refreshed.
                    task.Initialize();
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                // Runs on success and failure alike, so the busy indicator and the button are
                // always reset.
                if (BusyIndicator != null)
                {
                    BusyIndicator.Busy = false;
                }
                button.IsEnabled = true;
            }
        }
    }
}
