/*
 * Modal dialog whose XAML binds to the ViewModelUseFiducial passed in; the OK handler logs the
 * click and closes the window with an accepted result.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using AutomationModel.Models;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    public partial class ViewWindowChooseFiducial : Window
    {
        public ViewWindowChooseFiducial(ViewModelUseFiducial viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, @"buttonOK_Click");

            try
            {
                // Setting DialogResult throws if the window was not opened with ShowDialog; the
                // catch passes that exception to HandleException.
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
