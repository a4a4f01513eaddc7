/*
 * ComboBox whose template supplies a MaskedTextBoxFormsHost as PART_EditableTextBox. After the
 * template is applied, the box is made focusable. When a single item is selected on a loaded
 * control, the item's DisplayMemberPath value, read through Utils45.GetPropertyValue, is copied
 * into the box's text.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;

namespace WELRORA.Wpf.MVVM
{
    public class EditableComboBoxWithMaskedTextBox : ComboBox
    {
        private MaskedTextBoxFormsHost _editBox;
        public EditableComboBoxWithMaskedTextBox()
        {
            SelectionChanged += (s, e) =>
            {
                if (IsLoaded && _editBox != null)
                {
                    // Only single-item selections with a string display value are copied, and the
                    // text is written only when it differs, so reselecting the item already shown
                    // leaves it untouched.
                    if(DisplayMemberPath != null && e.AddedItems != null && e.AddedItems.Count == 1)
                    {
                        var displayValue = Utils45.GetPropertyValue(e.AddedItems[0], DisplayMemberPath) as string;

                        if (displayValue != null)
                        {
                            if (_editBox.Text != displayValue)
                            {
                                _editBox.Text = displayValue;
                            }
                        }
                    }
                }
            };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template without that part, or with another type there, leaves _editBox null, and
            // the other members then do nothing.
            _editBox = Template.FindName("PART_EditableTextBox", this) as MaskedTextBoxFormsHost;
            if (_editBox != null) _editBox.Focusable = true;
        }
        public void SetFocus()
        {
            _editBox?.SetFocus();
        }
    }
}
