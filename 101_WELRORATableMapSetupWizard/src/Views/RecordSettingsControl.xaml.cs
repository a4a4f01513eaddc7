namespace WELRORA.TableMapSetupWizard.Views
{
    /// <summary>
    /// Interaction logic for RecordSettingsControl.xaml
    /// </summary>
    public partial class RecordSettingsControl
    {
        public RecordSettingsControl()
        {
            // Loads the XAML markup; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
