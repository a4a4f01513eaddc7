using System.Windows;


namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowShapeModelManagement.xaml
    /// </summary>
    public partial class ViewWindowShapeModelManagement : Window
    {
        /// <summary>
        /// Creates the window from its markup; the caller sets the DataContext.
        /// </summary>
        public ViewWindowShapeModelManagement()
        {
            InitializeComponent();
        }
    }
}
