/*
 * Shows unit labels next to the touchdown length and velocity fields, using the current unit
 * presets.
 */
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Interaction logic for UserControlBaseTouchdownParameters.xaml
	/// </summary>
	internal partial class UserControlBaseTouchdownParameters : UserControl
	{
		public UserControlBaseTouchdownParameters()
		{
			InitializeComponent();
			tbLengthUnit.Text = UnitLengthPreset.Unit;
			// Velocity is labelled as length over time; for example, presets "mm" and "s" give
			// "mm/s".
			tbVelocityUnit.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
		}
	}
}
