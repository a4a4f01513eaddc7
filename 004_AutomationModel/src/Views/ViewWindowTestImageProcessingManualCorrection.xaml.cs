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
        /// Builds the window from its markup; the caller sets the DataContext.
        /// </summary>
        public ViewWindowTestImageProcessingManualCorrection()
        {
            InitializeComponent();
        }
    }
}
