/*
 * Modal dialog bound to the given ViewModelChooseMatrix; the selection stays in the view model,
 * and OK logs the click and then closes the dialog as accepted.
 */
using System;
using System.Windows;
using AutomationModel.Models;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    public partial class ViewWindowChooseMatrix : Window
    {
        public ViewWindowChooseMatrix(ViewModelChooseMatrix viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, @"buttonOK_Click");

            try
            {
                // Once this is set, ShowDialog returns true to the caller; Close runs only if the
                // assignment succeeds.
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
