/*
 * Edits touchdown force-limit parameters by binding to them, and labels the force unit.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Interaction logic for UserControlTouchdownParameters.xaml
	/// </summary>
	internal partial class UserControlTouchdownParameters : UserControl
	{
		public UserControlTouchdownParameters()
		{
			InitializeComponent();
		}

		public UserControlTouchdownParameters(TouchdownParameters touchdownParametersForceLimit) : this()
		{
			DataContext = touchdownParametersForceLimit;

			// The unit is set again on every Loaded event, so it follows the current force preset
			// each time the control enters the tree. The parameterless constructor never sets the
			// label.
			Loaded += (s, e) => {tbForceUnit.Text = UnitForcePreset.Unit;};
		}
	}
}
