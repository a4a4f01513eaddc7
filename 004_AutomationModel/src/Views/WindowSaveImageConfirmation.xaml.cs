using System.Windows;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for WindowSaveImageConfirmation.xaml
    /// </summary>
    public partial class WindowSaveImageConfirmation : Window
    {
        /// <summary>
        /// No code-behind logic; the content comes from the XAML.
        /// </summary>
        public WindowSaveImageConfirmation()
        {
            InitializeComponent();
        }
    }
}
