/*
 * Modal dialog for test options: the window binds to ViewModelConfigureTestOptions, while its
 * options grid binds to the view model's TestAtPositionEntry.
 */
using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    public partial class ViewWindowConfigureTestOptions : Window
    {
        public ViewWindowConfigureTestOptions(ViewModelConfigureTestOptions viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
            // This must follow InitializeComponent, which creates gridTestOptions; bindings inside
            // the grid then resolve against the entry rather than the view model.
            gridTestOptions.DataContext = viewmodel.TestAtPositionEntry;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, @"ButtonClose_Click");

            try
            {
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
