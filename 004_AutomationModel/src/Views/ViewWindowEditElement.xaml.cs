/*
 * Modal editor bound to the ViewModelEditElement it is given; the code-behind keeps no state of
 * its own, and OK logs the click and then closes the dialog as accepted.
 */
using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    public partial class ViewWindowEditElement : Window
    {
        public ViewWindowEditElement(ViewModelEditElement viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, @"buttonOK_Click");

            try
            {
                // Marks the dialog as accepted for the caller of ShowDialog.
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
