namespace WELRORA.TableMapSetupWizard.Views
{
    /// <summary>
    /// Interaction logic for TableSettingsControl.xaml
    /// </summary>
    public partial class TableSettingsControl
    {
        public TableSettingsControl()
        {
            // Loads the XAML markup; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
