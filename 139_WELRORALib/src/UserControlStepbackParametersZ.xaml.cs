namespace WELRORA.Lib {
using System.Runtime.InteropServices;
using System.Windows.Controls;

/// <summary>
/// User control for the modal window WindowStepbackParametersZ.
/// </summary>
[ComVisible(false)]
public partial class UserControlStepbackParametersZ : UserControl {
	/// <summary>
	/// Default constructor.
	/// </summary>
	public UserControlStepbackParametersZ() {
		// InitializeComponent loads the XAML content and must run before the control is used.
		InitializeComponent();
	}
}
}
