/*
 * Edits seven boolean display flags of a passed-in ApplicationConfig through checkboxes. The
 * constructor loads the flags into the boxes, and btnSave_Click writes them back, saves the config
 * to the given file and closes. Closing without Save leaves the config unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Interaktionslogik für Window_DisplayOptions.xaml
    /// </summary>
    public partial class Window_DisplayOptions : Window
    {
        /// <summary>
        /// Can hold null, so it is a reference; saving changes the caller's config object itself,
        /// not a copy.
        /// </summary>
        ApplicationConfig applicationConfig = null;
        string fileForApplicationConfig = null;
              
        internal Window_DisplayOptions(Window owner, ApplicationConfig presets, string fileForApplicationConfig)
            : base()
        {
            // Must run first: it creates the named checkboxes, which are null until then.
            this.InitializeComponent();
            WELRORA.UtilsManaged.Utils.CopyWindowStyle(
                this,
                owner);

            this.fileForApplicationConfig = fileForApplicationConfig;
            this.applicationConfig = presets;

            // Each checkbox mirrors one config flag; btnSave_Click must keep the same pairing.
            this.cbShowManControl.IsChecked = this.applicationConfig.ShowSimpleControlPanel;
            this.cbShowAdvControl.IsChecked = this.applicationConfig.ShowAdvancedControlPanel;
            this.cbShowOpeningOptions.IsChecked = this.applicationConfig.ShowOpeningOptions;
            this.cbShowClosingOptions.IsChecked = this.applicationConfig.ShowClosingOptions;
            this.cbShowLightControl.IsChecked = this.applicationConfig.ShowLightControlPanel;
            this.cbShowValueDisplay.IsChecked = this.applicationConfig.ShowValueDisplay;
            this.cbShowChangingTips.IsChecked = this.applicationConfig.ShowChangeTips;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; reading Value assumes each box is checked or
            // unchecked, never indeterminate.
            this.applicationConfig.ShowSimpleControlPanel = this.cbShowManControl.IsChecked.Value;
            this.applicationConfig.ShowAdvancedControlPanel = this.cbShowAdvControl.IsChecked.Value;
            this.applicationConfig.ShowOpeningOptions = this.cbShowOpeningOptions.IsChecked.Value;
            this.applicationConfig.ShowClosingOptions = this.cbShowClosingOptions.IsChecked.Value;
            this.applicationConfig.ShowLightControlPanel = this.cbShowLightControl.IsChecked.Value;
            this.applicationConfig.ShowValueDisplay = this.cbShowValueDisplay.IsChecked.Value;
            this.applicationConfig.ShowChangeTips = this.cbShowChangingTips.IsChecked.Value;

            // The config is updated before saving; if Save throws, the window stays open with the
            // config already changed.
            this.applicationConfig.Save(this.fileForApplicationConfig);

            this.Close();
        }
    }
}
