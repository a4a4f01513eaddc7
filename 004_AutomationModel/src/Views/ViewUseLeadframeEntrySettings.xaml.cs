using System.Windows;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for <see cref="ViewUseLeadframeEntrySettings" />.
    /// </summary>
    public partial class ViewUseLeadframeEntrySettings : Window
    {
        /// <summary>
        /// Window with no code-behind logic beyond loading the XAML; settings come through data
        /// binding.
        /// </summary>
        public ViewUseLeadframeEntrySettings()
        {
            InitializeComponent();
        }
    }
}
