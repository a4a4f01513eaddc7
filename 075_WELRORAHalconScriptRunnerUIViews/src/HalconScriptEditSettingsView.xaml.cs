using System.Windows.Controls;

namespace WELRORA.HalconScriptRunner.UI.Views
{
    /// <summary>
    /// HalconScriptEditSettingsView.
    /// </summary>
    public partial class HalconScriptEditSettingsView : UserControl
    {
        /// <summary>
        /// Init HalconScriptEditSettingsView.
        /// </summary>
        public HalconScriptEditSettingsView() => InitializeComponent();
    }
}
