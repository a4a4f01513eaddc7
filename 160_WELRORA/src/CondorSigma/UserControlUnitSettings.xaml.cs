/*
 * Builds the unit settings editor row by row in code. Each AddRow call appends one grid row: a
 * label, a combo box of an enum's values bound to the preferred-unit property, and, when asked, an
 * auto-range check box bound to its flag. The bindings name properties by path and resolve against
 * the UnitSettings object set as DataContext. The rows appear in call order, from force down to
 * temperature.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Editor of a user's preferred units: one choice per quantity, with the auto-range option
    /// beside it when showAutoRange is set.
    /// </summary>
    public partial class UserControlUnitSettings : UserControl
    {
        public UserControlUnitSettings(UnitSettings unitSettings, bool showAutoRange)
        {
            InitializeComponent();
            DataContext = unitSettings;
            AddRow("Force", nameof(UnitSettings.PreferredForceUnit), typeof(WELRORA.UtilsManaged.EnForceUnit), nameof(UnitSettings.EnableAutoRangingForce), showAutoRange);
            AddRow("Length", nameof(UnitSettings.PreferredLengthUnit), typeof(WELRORA.UtilsManaged.EnLengthUnit), nameof(UnitSettings.EnableAutoRangingLength), showAutoRange);
            AddRow("Energy", nameof(UnitSettings.PreferredEnergyUnit), typeof(WELRORA.UtilsManaged.EnEnergyUnit), nameof(UnitSettings.EnableAutoRangingEnergy), showAutoRange);
            AddRow("Time", nameof(UnitSettings.PreferredTimeUnit), typeof(WELRORA.UtilsManaged.EnTimeUnit), nameof(UnitSettings.EnableAutoRangingTime), showAutoRange);
            AddRow("Angle", nameof(UnitSettings.PreferredAngleUnit), typeof(WELRORA.UtilsManaged.EnAngleUnit), nameof(UnitSettings.EnableAutoRangingAngle), showAutoRange);
            AddRow("Mass", nameof(UnitSettings.PreferredMassUnit), typeof(WELRORA.UtilsManaged.EnMassUnit), nameof(UnitSettings.EnableAutoRangingMass), showAutoRange);
            AddRow("Temperature", nameof(UnitSettings.PreferredTemperatureUnit), typeof(WELRORA.UtilsManaged.EnTemperatureUnit), nameof(UnitSettings.EnableAutoRangingTemperature), showAutoRange);
        }

        private void AddRow(string label, string unitProperty, Type unitEnum, string autoRangeProperty, bool showAutoRange)
        {
            // The new row's index is the row count before adding, so each call lands one row below
            // the previous one. If the grid starts with no rows, Force is row 0 and Temperature
            // row 6.
            int row = gridUnits.RowDefinitions.Count;
            gridUnits.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var text = new TextBlock { Text = label, Margin = new Thickness(2) };
            Grid.SetRow(text, row);
            gridUnits.Children.Add(text);

            // Enum.GetValues yields the boxed members of the given enum, so the bound property's
            // value selects the matching item by enum equality. Passing a type that is not an enum
            // throws.
            var combo = new ComboBox { ItemsSource = Enum.GetValues(unitEnum), MinWidth = 80, Margin = new Thickness(2) };
            combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(unitProperty));
            Grid.SetRow(combo, row);
            Grid.SetColumn(combo, 1);
            gridUnits.Children.Add(combo);

            // Without auto range no check box is created, so column 2 stays empty and the flag is
            // neither shown nor changed here.
            if (showAutoRange)
            {
                var check = new CheckBox { Content = "Auto range", Margin = new Thickness(2) };
                check.SetBinding(CheckBox.IsCheckedProperty, new Binding(autoRangeProperty));
                Grid.SetRow(check, row);
                Grid.SetColumn(check, 2);
                gridUnits.Children.Add(check);
            }
        }
    }
}
