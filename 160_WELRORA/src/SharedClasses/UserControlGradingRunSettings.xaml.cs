/*
 * Code-behind for grading run settings: it shows the length unit from UnitLengthPreset and copies
 * the selected stage position from its combo box into the GradingRunSettings instance held in
 * DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Interaction logic for UserControlGradingRunSettings.xaml
    /// </summary>
    public partial class UserControlGradingRunSettings : UserControl
    {
        public UserControlGradingRunSettings()
        {
            InitializeComponent();
            textUnit.Text = UnitLengthPreset.Unit;
        }

        private void StagePosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the combo box is loaded, as during initial binding,
            // are ignored and not logged.
            if (comboStagePositions.IsLoaded)
            {
                Utils45.OperatorLogSend(this, "StagePosition_SelectionChanged");
                try
                {
                    // this code changes both binding source and target securely:
                    GradingRunSettings settings = this.DataContext as GradingRunSettings;
                    if (settings != null)
                    {
                        // The combo items are boxed Int32 values; unboxing anything else throws,
                        // which HandleException catches along with any setter failure, and a
                        // DataContext of another type changes nothing.
                        Int32 enumValue = (Int32)comboStagePositions.SelectedItem;
                        settings.GradingRunStagePosition = (SigmaInterfaces.StagePosition)enumValue;
                    }
                }
                catch (Exception exception)
                {
                    exception.HandleException(false);
                }
            }
        }
    }
}
