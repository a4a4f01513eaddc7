/*
 * Edits the settings shared by every method type on whichever BaseMethod is set as DataContext. On
 * a DataContext change the user-table list and the preferred-unit list are pointed at the method's
 * own lists, so the menu handlers change the method's data by adding to or removing from those
 * lists. The result-code combo gets its items only through the ResultCodeGroups setter, and a
 * selection writes the chosen group back to the method. Every handler does nothing when
 * DataContext is not a BaseMethod.
 */
namespace WELRORA.Lib {	
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;
using System.Runtime.InteropServices;

/// <summary>
/// Userinterface containing controls applicable to all method types.
/// </summary>
[ComVisible(false)]
public partial class UserControlBaseMethod : UserControl {
	#region PublicMembers

	private ObservableCollection<ResultCodeGroup> _resultCodeGroups;

	/// <summary>
	/// Collection of applicable result code instances.
	/// </summary>
	public ObservableCollection<ResultCodeGroup> ResultCodeGroups {
		get { return _resultCodeGroups; }
		set {
			_resultCodeGroups = value;
			// The combo box is filled only here, so the owning control must assign this property
			// for any group to be selectable.
			comboResultCodeGroup.ItemsSource = value;
		}
	}
	#endregion

	#region UI_Events

	/// <summary>
	/// Default constructor.
	/// </summary>
	public UserControlBaseMethod() {
		InitializeComponent();

		//The handler will be called in case the DataContext is changed.
		DataContextChanged += UserControl_DataContextChanged;
	}

	private void UserControl_DataContextChanged(Object sender,
		DependencyPropertyChangedEventArgs e) {
			// A DataContext that is null or not a BaseMethod returns early and leaves the previous
			// item sources in place.
			var m = e.NewValue as BaseMethod;
			if (null == m) return;
			// Both sources are the method's own list instances, so the insert and delete handlers
			// below edit the method itself rather than a copy.
			lbUserTables.ItemsSource = m.NamesUserTables;			
			lvPreferredMeasurementUnits.ItemsSource = m.PreferredMeasurementUnits;
		}

#pragma warning disable 1591 // Handles a button click event.
	private void MenuItem_UserTableInsert_Click(object sender, RoutedEventArgs e) {
		Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);
		var m = (DataContext as BaseMethod);
		if (null != m)
			m.NamesUserTables.Add("<new name>");
	}

	private void MenuItem_UserTableDelete_Click(object sender, RoutedEventArgs e) {
		Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);
		var m = (DataContext as BaseMethod);
		if (null != m) {
			var s = lbUserTables.SelectedItem as string;
			// List.Remove removes the first entry equal to the selected string, so with duplicate
			// names an earlier duplicate goes first.
			if (!string.IsNullOrEmpty(s))
				m.NamesUserTables.Remove(s);
		}
	}

	private void MenuItem_UserTableMoveUp_Click(object sender, RoutedEventArgs e) {
		Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);
		Utils.MessageBoxNotYetImplemented(Window.GetWindow(this));
	}

	private void MenuItem_PreferredMeasurementUnitInsert_Click(object sender,
		RoutedEventArgs e) {
			Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);
			var m = (DataContext as BaseMethod);
			if (null != m) {
				m.PreferredMeasurementUnits.Add(new MeasurementUnitRequirements {
					PreferredSensor = new SensorRequirements {
						SensorType = SensorType.ve150Newton
					}
				});
				Utils.MessageBoxNotYetImplemented(null);
			}
		}

	private void MenuItem_PreferredMeasurementUnitDelete_Click(object sender,
		RoutedEventArgs e) {
			Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);
			var m = (DataContext as BaseMethod);
			if (null != m) {
				var s = lvPreferredMeasurementUnits.SelectedItem as MeasurementUnitRequirements;
				if (null != s)
					m.PreferredMeasurementUnits.Remove(s);
			}
		}

	private void comboResultCodeGroup_SelectionChanged(object sender,
		SelectionChangedEventArgs e) {
			var m = (DataContext as BaseMethod);
			if (null != m) {
				// The as-cast yields null when the selection is cleared, which sets the method's
				// group to null.
				m.ResultCodeGroup = comboResultCodeGroup.SelectedItem as ResultCodeGroup;
			}
		}
#pragma warning restore 1591
	#endregion
}
}
