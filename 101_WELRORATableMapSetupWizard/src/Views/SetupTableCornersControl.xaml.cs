namespace WELRORA.TableMapSetupWizard.Views
{
    /// <summary>
    /// Interaction logic for SetupTableCornersControl.xaml
    /// </summary>
    public partial class SetupTableCornersControl
    {
        public SetupTableCornersControl()
        {
            // Loads the XAML markup; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
