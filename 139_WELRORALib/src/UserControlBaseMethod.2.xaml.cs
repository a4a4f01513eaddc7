/*
 * A WPF editor for a BaseMethod that is set as this control's DataContext. When the DataContext
 * changes, two lists are pointed at the method's NamesUserTables and PreferredMeasurementUnits
 * collections. The context-menu handlers then add to or remove from those collections directly.
 * Result code groups come in through the ResultCodeGroups property, which fills the combo box, and
 * picking an entry writes that group back to the method.
 */
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    /// <summary>
    /// UserControlBaseMethod.xaml の相互作用ロジック
    /// </summary>
    [ComVisible(false)]
    public partial class UserControlBaseMethod : UserControl
    {
        public ObservableCollection<ResultCodeGroup> ResultCodeGroups
        {
            get { return _resultCodeGroups; }
            // Assigning this property is what fills the combo box, so callers must set it for any
            // group to be selectable; the getter returns the stored field, not the combo's current
            // items.
            set
            {
                _resultCodeGroups = value;
                comboResultCodeGroup.ItemsSource = value;
            }
        }
        private ObservableCollection<ResultCodeGroup> _resultCodeGroups;

        public UserControlBaseMethod()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent because the handler uses lbUserTables and
            // lvPreferredMeasurementUnits, which only exist once the XAML is loaded.
            this.DataContextChanged += UserControl_DataContextChanged;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If the new DataContext is null or not a BaseMethod, both lists keep their previous
            // ItemsSource.
            BaseMethod _baseMethod = e.NewValue as BaseMethod;
            if (_baseMethod != null)
            {
                lbUserTables.ItemsSource = _baseMethod.NamesUserTables;
                lvPreferredMeasurementUnits.ItemsSource = _baseMethod.PreferredMeasurementUnits;
            }
        }

        private void MenuItem_UserTableInsert_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItem_UserTableInsert_Click");
            BaseMethod baseMethod = DataContext as BaseMethod;
            if (baseMethod != null)
            {
                // Appends a placeholder at the end with no duplicate check, so repeated inserts
                // add identical entries.
                baseMethod.NamesUserTables.Add("<new name>");
            }
        }

        private void MenuItem_UserTableDelete_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItem_UserTableDelete_Click");
            BaseMethod baseMethod = DataContext as BaseMethod;
            if (baseMethod != null)
            {
                // Nothing happens if nothing is selected or the name is empty; removal is by
                // value, so with duplicate names the first equal entry goes, not necessarily the
                // selected row.
                string selectedString = lbUserTables.SelectedItem as string;
                if (!string.IsNullOrEmpty(selectedString))
                {
                    baseMethod.NamesUserTables.Remove(selectedString);
                }
            }
        }

        private void MenuItem_UserTableMoveUp_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItem_UserTableMoveUp_Click");
            Utils.MessageBoxNotYetImplemented(Window.GetWindow(this));
        }

        private void MenuItem_PreferredMeasurementUnitInsert_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItem_PreferredMeasurementUnitInsert_Click");
            BaseMethod baseMethod = DataContext as BaseMethod;
            if (baseMethod != null)
            {
                // The new entry starts with only the sensor type set; other requirements are left
                // at their defaults.
                baseMethod.PreferredMeasurementUnits.Add(new MeasurementUnitRequirements()
                                                          {PreferredSensor = new SensorRequirements()
                                                                                  {SensorType = SensorType.MosforceInlineShearWBMS}});
                Utils.MessageBoxNotYetImplemented(null);
            }
        }

        private void MenuItem_PreferredMeasurementUnitDelete_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItem_PreferredMeasurementUnitDelete_Click");
            BaseMethod baseMethod = DataContext as BaseMethod;
            if (baseMethod != null)
            {
                // With no selection, or a selection of another type, nothing is removed.
                MeasurementUnitRequirements selectedMU = lvPreferredMeasurementUnits.SelectedItem as MeasurementUnitRequirements;
                if (selectedMU != null)
                {
                    baseMethod.PreferredMeasurementUnits.Remove(selectedMU);
                }
            }
        }

        private void comboResultCodeGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BaseMethod baseMethod = DataContext as BaseMethod;
            if (baseMethod != null)
            {
                // The as-cast means a cleared selection or a non-group item sets the method's
                // ResultCodeGroup to null.
                baseMethod.ResultCodeGroup = comboResultCodeGroup.SelectedItem as ResultCodeGroup;
            }
        }
    }
}
