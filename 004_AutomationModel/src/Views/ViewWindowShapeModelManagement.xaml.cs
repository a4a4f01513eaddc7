using System.Windows;


namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowShapeModelManagement.xaml
    /// </summary>
    public partial class ViewWindowShapeModelManagement : Window
    {
        /// <summary>
        /// Creates the window from markup that declares no child elements.
        /// </summary>
        public ViewWindowShapeModelManagement()
        {
            InitializeComponent();
        }
    }
}
