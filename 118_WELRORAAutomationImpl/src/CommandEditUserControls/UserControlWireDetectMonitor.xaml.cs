using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl.CommandEditUserControls
{
    /// <summary>
    /// Interaction logic for UserControlWireDetectMonitor.xaml
    /// </summary>
    public partial class UserControlWireDetectMonitor : UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UserControlWireDetectMonitor()
        {
            InitializeComponent();

            // The unit labels are read from the presets once, at construction. A later change of
            // preset does not update an existing control.
            textUnitAngle.Text = UnitAnglePreset.Unit;
            textUnitLength.Text = UnitLengthPreset.Unit;
        }

        /// <summary>
        /// Constructor that sets the parameters.
        /// </summary>
        /// <param name="wpos">A object to edit.</param>
        public UserControlWireDetectMonitor(TestImageProcessingPosition wpos) : this()
        {
            DataContext = wpos;
        }
    }
}
