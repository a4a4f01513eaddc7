/*
 * Fills the distance, force and time unit labels from the presets once at construction, so a
 * preset changed later is not shown until the control is created again.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.MeasurementGraphSettings
{
	/// <summary>
	/// Interaction logic for UserControlMeasurementGraphSettings.xaml
	/// </summary>
	public partial class UserControlMeasurementGraphSettings : UserControl
    {
		public UserControlMeasurementGraphSettings()
		{
			InitializeComponent();
			textDistUnit.Text = UnitLengthPreset.UnitInBrackets;
			textForceUnit.Text = UnitForcePreset.UnitInBrackets;
			textTimeUnit.Text = UnitTimePreset.UnitInBrackets;
		}
	}
}
