/*
 * Modal chooser for an automation entry type. Clicking an entry button passes that button's
 * AutomationEntryWithTypeName to the view model's SelectEntry, uses the result as DialogResult and
 * closes the window; any close disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowChooseAutomationCommand.xaml
    /// </summary>
    public partial class ViewWindowChooseAutomationCommand : Window
    {
        public ViewWindowChooseAutomationCommand(ViewModelWindowChooseAutomationEntryType viewmodel)
        {
            InitializeComponent();
            this.DataContext = viewmodel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(Button_Click));
            // Clicks that arrive before the window has loaded are ignored.
            if (!this.IsLoaded)
            {
                return;
            }
            try
            {
                if (sender is Button button)
                {
                    // r stays true when DataContext is not the expected view model. The direct
                    // cast throws for any other button DataContext, and HandleException receives
                    // that exception.
                    bool r = true;
                    if (this.DataContext is ViewModelWindowChooseAutomationEntryType model)
                    {
                        r = model.SelectEntry((AutomationEntryWithTypeName)button.DataContext);
                    }
                    this.DialogResult = r;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing runs for the click-driven Close and for any other close, so the view model
            // is disposed either way.
            if (this.DataContext is ViewModelWindowChooseAutomationEntryType model)
            {
                model.Dispose();
            }
        }
    }
}
