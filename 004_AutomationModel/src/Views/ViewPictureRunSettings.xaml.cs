using System.Windows;
using WELRORA.MoveApi;
using AutomationModel.Entries;
using WELRORA.SharedClasses;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaktionslogik für ViewPictureRunSettings.xaml
    /// </summary>
    public partial class ViewPictureRunSettings : Window
    {
        public ViewPictureRunSettings()
        {
            InitializeComponent();

            // The vector control is created in code and placed into the group box, so its binding
            // must be set on groupVector rather than in XAML.
            groupVector.Content = new UserControlBasePELVILIAVectorUserUnits();

            // The DataContext is only read here, right after InitializeComponent, so the offset
            // control is bound only when the XAML itself sets a PictureRunSettings context; a
            // context assigned later by the caller does not reach it.
            if (this.DataContext is PictureRunSettings settings)
                groupVector.DataContext = settings.Offset;
        }
    }
}
