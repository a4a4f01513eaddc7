using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Views
{
    public partial class ViewWindowTesterSpecificAutomationSettings : Window
    {
        /// <summary>
        /// Builds the window from its markup; the caller sets the DataContext.
        /// </summary>
        public ViewWindowTesterSpecificAutomationSettings()
        {
            InitializeComponent();
        }
    }
}
