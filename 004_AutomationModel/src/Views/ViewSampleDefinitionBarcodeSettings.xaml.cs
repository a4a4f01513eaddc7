using System.Windows;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for <see cref="ViewSampleDefinitionBarcodeSettings" />.
    /// </summary>
    public partial class ViewSampleDefinitionBarcodeSettings : Window
    {
        /// <summary>
        /// Window with no code-behind logic beyond loading the XAML; settings come through data
        /// binding.
        /// </summary>
        public ViewSampleDefinitionBarcodeSettings()
        {
            InitializeComponent();
        }
    }
}
