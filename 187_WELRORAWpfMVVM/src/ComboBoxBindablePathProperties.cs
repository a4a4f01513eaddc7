/*
 * Extends ComboBox with DisplayMember and SelectedMember properties whose bound values become
 * DisplayMemberPath and SelectedValuePath once the control has loaded. On Loaded, each value is
 * read through DependencyPropertiesUtility, which finds the bound source property by reflection.
 * Any string found is applied, and SelectedValue is then reassigned so the selection is
 * re-evaluated against the new path.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Wpf.MVVM
{
    public class ComboBoxBindablePathProperties : ComboBox
    {
        public static DependencyProperty DisplayMemberProperty = DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(ComboBoxBindablePathProperties));

        public static DependencyProperty SelectedMemberProperty = DependencyProperty.Register(nameof(SelectedMember), typeof(string), typeof(ComboBoxBindablePathProperties));

        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        public string SelectedMember
        {
            get { return (string)GetValue(SelectedMemberProperty); }
            set { SetValue(SelectedMemberProperty, value); }
        }

        public ComboBoxBindablePathProperties()
        {
            this.Loaded += (s, e) =>
            {
                // Only a bound property yields a value here; a plain local string is not picked
                // up, because the resolver returns null when there is no binding expression.
                if (DependencyPropertiesUtility.ResolveDependencyPropertyValue(this, SelectedMemberProperty) is string selectedMember)
                {
                    SelectedValuePath = selectedMember;
                }

                if (DependencyPropertiesUtility.ResolveDependencyPropertyValue(this, DisplayMemberProperty) is string displayMember)
                {
                    DisplayMemberPath = displayMember;
                }

                UpdateSelectedValue();
            };
        }

        private void UpdateSelectedValue()
        {
            //http://stackoverflow.com/questions/15685576/wpf-combobox-selectedvaluepath-update-when-selected-value-changes
            object selectedValue = SelectedValue;
            // Clearing and then restoring SelectedValue forces the control to match the stored
            // value against the items using the SelectedValuePath just set.
            SelectedValue = null;
            SelectedValue = selectedValue;
        }

    }
}
