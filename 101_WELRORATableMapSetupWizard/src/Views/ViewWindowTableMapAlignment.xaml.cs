namespace WELRORA.TableMapSetupWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowTableMapAlignment.xaml
    /// </summary>
    public partial class ViewWindowTableMapAlignment
    {
        public ViewWindowTableMapAlignment()
        {
            // Loads the XAML markup; without it the window shows nothing.
            InitializeComponent();
        }
    }
}
