using System.Windows;
using AutomationModel.Entries;
using AutomationModel.Models;
using WELRORA.AutoFocus.Models;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowTestImageProcessingManualCorrection.xaml
    /// </summary>
    public partial class ViewWindowTestImageProcessingManualCorrection : Window
    {
        /// <summary>
        /// Builds the window from its markup; the markup declares only a name and no controls, so
        /// nothing here binds to data.
        /// </summary>
        public ViewWindowTestImageProcessingManualCorrection()
        {
            InitializeComponent();
        }
    }
}
