/*
 * The constructor only loads the XAML layout; with no DataContext and no handlers here, bound data
 * depends on a source set in XAML or by the caller.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using AutomationModel.Models;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    public partial class ViewWindowFiducialLocator : Window
    {
        public ViewWindowFiducialLocator()
        {
            InitializeComponent();
        }
    }
}
