/*
 * Window whose constructor only loads its XAML; the code-behind sets no DataContext, so any
 * binding source comes from the XAML or from the code that opens it.
 */
using System.Windows;
using System.Windows.Controls;
using AutomationModel.Models;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowFiducialEditor.xaml
    /// </summary>
    public partial class ViewWindowFiducialEditor : Window
    {
        public ViewWindowFiducialEditor()
        {
            InitializeComponent();
        }
    }
}
