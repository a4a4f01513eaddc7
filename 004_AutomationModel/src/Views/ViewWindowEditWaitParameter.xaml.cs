/*
 * Window bound to the given ViewModelEditWaitParameter; its code-behind defines no handlers and
 * never sets DialogResult.
 */
using System.Windows;
using AutomationModel.Models;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    public partial class ViewWindowEditWaitParameter : Window
    {
        public ViewWindowEditWaitParameter(ViewModelEditWaitParameter viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }
    }
}
