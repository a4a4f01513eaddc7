using System.Windows.Controls;

namespace WELRORA.AutomationImpl.CommandEditUserControls
{
    /// <summary>
    /// Interaction logic for UserControlTestQuadrantChoice.xaml
    /// </summary>
    public partial class UserControlTestQuadrantChoice : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UserControlTestQuadrantChoice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor that sets the parameters.
        /// </summary>
        /// <param name="testImageProcessing">A object to edit.</param>
        public UserControlTestQuadrantChoice(TestImageProcessing testImageProcessing) : this()
        {
            // The passed object becomes the binding source. The parameterless constructor leaves
            // DataContext to be inherited from the parent.
            DataContext = testImageProcessing;
        }
    }
}
