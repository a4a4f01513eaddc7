namespace WELRORA.Lib {
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// User control specific to MethodCalibrate.
/// </summary>
[ComVisible(false)]
public partial class UserControlMethodCalibrate : UserControl {
	#region PrivateMembers
	private Window ownerWindow;
	private MachineParameters machineParameters;
	#endregion

	/// <summary>
	/// Default constructor.
	/// </summary>
	/// <param name="ownerWindow">WPF window instance.</param>
	/// <param name="machineParameters">Used to relate the any resource object instances
	/// to the corresponding xml configuration file.</param>
	public UserControlMethodCalibrate(Window ownerWindow, MachineParameters machineParameters) {
		InitializeComponent();
		// The owner window and machine parameters are kept so the control can open owned dialogs
		// and reach machine resources.
		this.ownerWindow = ownerWindow;
		this.machineParameters = machineParameters;
	}
}
}
