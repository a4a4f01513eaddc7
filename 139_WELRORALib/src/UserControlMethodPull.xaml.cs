/*
 * Edits the settings specific to MethodPull. The constructor hands the machine's result-code
 * groups to the embedded base control and subscribes to DataContext changes. On each change the
 * new method is cached and all four enable-checkbox handlers are rerun, so each edit button's
 * enabled state matches its checkbox for the new method. Each edit button opens a modal dialog for
 * the matching parameter object on the cached method, and does nothing when the method, the
 * parameter object or the returned window is null.
 */
namespace WELRORA.Lib {
using System.Windows;
using System.Windows.Controls;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using System.Runtime.InteropServices;

/// <summary>
/// User control specific to MethodPull, contains all instances plus required logic.
/// </summary>
[ComVisible(false)]
public partial class UserControlMethodPull : UserControl {
	#region PrivateMembers
	private MethodPull method;
	private Window ownerWindow;
	private MachineParameters machineParameters;
	#endregion

	#region ConstructorEvents
	/// <summary>
	/// Default constructor.
	/// </summary>
	/// <param name="ownerWindow">WPF window instance.</param>
	/// <param name="machineParameters">Used to relate the any resource object instances
	/// to the corresponding xml configuration file.</param>
	public UserControlMethodPull(Window ownerWindow, MachineParameters machineParameters) {
		InitializeComponent();
		this.ownerWindow = ownerWindow;
		this.machineParameters = machineParameters;
		// With null machine parameters the embedded base control gets no result-code groups.
		if (null != machineParameters)
			userControlBaseMethod.ResultCodeGroups = machineParameters.ResultCodeGroups;
		DataContextChanged += UserControl_DataContextChanged;
	}
	
	//Central function to configure the user control.
	#pragma warning disable 1591 // no need to document called handlers
	private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
		// Becomes null when the new DataContext is not a MethodPull, which makes every edit button
		// a no-op.
		method = DataContext as MethodPull;
		// The click handlers read only their checkbox, so calling them with null sender and
		// arguments is enough to resync the buttons.
		cbEnableLoopheight_Click(null, null);
		cbEnableFallback_Click(null, null);
		cbEnableStepback_Click(null, null);
		cbEnableNonDestructive_Click(null, null);
	}

	private void cbEnableLoopheight_Click(object sender, RoutedEventArgs e) {
		// IsChecked is a nullable bool; comparing with true keeps the button disabled for both
		// unchecked and indeterminate states.
		btnEditLoopheightParameters.IsEnabled = cbEnableLoopheight.IsChecked == true;
	}
	
	private void btnEditLoopheightParameters_Click(object sender, RoutedEventArgs e) {
		if(null != method)
			if (null != method.touchdownParameters) {
				// Unlike the other three dialogs, the touchdown editor also receives the machine
				// parameters.
				var td = method.touchdownParameters.GetWindowEditTouchdownParameters(ownerWindow, machineParameters);
				if (null != td)
					td.ShowDialog();
			}
	}
		
	private void cbEnableFallback_Click(object sender, RoutedEventArgs e) {
		btnEditFallbackParameters.IsEnabled = cbEnableFallback.IsChecked == true;
	}

	private void btnEditFallbackParameters_Click(object sender, RoutedEventArgs e) {
		if (null != method)
			if (null != method.fallbackParameters) {
				var window = method.fallbackParameters.GetWindowEdit(ownerWindow);
				if (null != window)
					window.ShowDialog();
			}
	}
	
	private void cbEnableStepback_Click(object sender, RoutedEventArgs e) {
		btnEditStepbackParameters.IsEnabled = cbEnableStepback.IsChecked == true;
	}

	private void btnEditStepbackParameters_Click(object sender, RoutedEventArgs e) {
		if (null != method)
			if (null != method.stepbackParameters) {
				var window = method.stepbackParameters.GetWindowEdit(ownerWindow);
				if (null != window)
					window.ShowDialog();
			}
	}

	private void cbEnableNonDestructive_Click(object sender, RoutedEventArgs e) {
		btnEditNonDestructiveParameters.IsEnabled = cbEnableNonDestructive.IsChecked == true;
	}

	private void btnEditNonDestructive_Click(object sender, RoutedEventArgs e)
	{
		if (null != method)
			if (null != method.nonDestructiveParameters)
			{
				var window = method.nonDestructiveParameters.GetWindowEdit(ownerWindow);
				if (null != window)
					window.ShowDialog();
			}
	}
	#pragma warning restore 1591
	#endregion	
}
}
