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
        /// Builds the window from its markup, which currently declares no controls or bindings.
        /// </summary>
        public ViewWindowTesterSpecificAutomationSettings()
        {
            InitializeComponent();
        }
    }
}
