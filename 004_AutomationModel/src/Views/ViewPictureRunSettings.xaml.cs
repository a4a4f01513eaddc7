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

            // The XAML binds groupVector's DataContext to Offset, so a context the caller assigns
            // later reaches the offset control too; this only covers a context already set here.
            if (this.DataContext is PictureRunSettings settings)
                groupVector.DataContext = settings.Offset;
        }
    }
}
