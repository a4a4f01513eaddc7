/*
 * An editor dialog for the InputMask string of an ISPCFields field. The text box starts with the
 * field's current mask, and buttons append single mask characters or remove text. OK writes the
 * text back to the field, while Cancel closes without writing. Nothing reaches the field before
 * OK, so all edits are held only in textInputMask.
 */
using System;
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowInputMask.xaml
    /// </summary>
    public partial class ViewWindowInputMask : Window
    {
        /// <summary>
        /// Set only by the field constructor. With the parameterless constructor it stays null, so
        /// OK throws inside its try block, the exception goes to Utils.HandleException, and the
        /// window stays open.
        /// </summary>
        private ISPCFields _field;

        public ViewWindowInputMask()
        {
            InitializeComponent();
        }

        public ViewWindowInputMask(ISPCFields field) : this()
        {
            _field = field;
            textInputMask.Text = _field.InputMask;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The field is written before Close, so if the setter throws, the window remains
                // open with the typed text intact.
                _field.InputMask = textInputMask.Text;
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Cancel never touches _field, so every edit made in the text box is discarded.
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonDelMask_Click(object sender, RoutedEventArgs e)
        {
            // This clears only the text box; the field keeps its old mask until OK is pressed.
            textInputMask.Text = "";

        }

        private void ButtonDelChar_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The length check keeps Substring from getting a length of -1 on empty text. For
                // example, "0L>" becomes "0L", and "" is left unchanged.
                if (textInputMask.Text.Length > 0)
                    textInputMask.Text = textInputMask.Text.Substring(0, textInputMask.Text.Length - 1);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonAddAny_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Each add button appends exactly one character at the end of the text, never at
                // the caret, so the only edits besides appending are clearing and removing the
                // last character.
                textInputMask.Text = textInputMask.Text + "C";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonAddChar_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                textInputMask.Text = textInputMask.Text + "L";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonAddDig_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                textInputMask.Text = textInputMask.Text + "0";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonUppShift_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                textInputMask.Text = textInputMask.Text + ">";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonLowShift_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                textInputMask.Text = textInputMask.Text + "<";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonDisShift_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                textInputMask.Text = textInputMask.Text + "|";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
