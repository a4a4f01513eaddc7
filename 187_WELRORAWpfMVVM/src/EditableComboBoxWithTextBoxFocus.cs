/*
 * ComboBox that forwards focus to its editable text part. When the control gets focus while it is
 * editable, loaded and visible, both logical and keyboard focus move to the template's
 * PART_EditableTextBox, which is located in OnApplyTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WELRORA.Wpf.MVVM
{
    public class EditableComboBoxWithTextBoxFocus : ComboBox
    {
        public EditableComboBoxWithTextBoxFocus()
        {
            GotFocus += (s, e) =>
            {
                // Visibility must be exactly Visible; a Hidden or Collapsed control keeps focus on
                // the ComboBox itself.
                if (IsEditable && IsLoaded && Visibility == Visibility.Visible)
                {
                    if (_editBox != null)
                    {
                        _editBox.Focus();
                        Keyboard.Focus(_editBox);
                    }
                }
            };
        }

        private UIElement _editBox;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template contains an element named PART_EditableTextBox only while editable.
            _editBox = Template.FindName("PART_EditableTextBox", this) as UIElement;
            if (_editBox != null) _editBox.Focusable = true;
        }
    }
}
