namespace WELRORA.TableMapSetupWizard.Views
{
    /// <summary>
    /// Interaction logic for CameraVacuumSelectionControl.xaml
    /// </summary>
    public partial class CameraVacuumSelectionControl
    {
        public CameraVacuumSelectionControl()
        {
            // Loads the XAML markup; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
