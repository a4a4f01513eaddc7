using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// WindowsFormsHost that holds a WinForms MaskedTextBox, for masked input in WPF.
    /// </summary>
    public class MaskedTextBoxFormsHost : WindowsFormsHost
    {
        private readonly MaskedTextBox _maskedTextBox = new MaskedTextBox();

        public MaskedTextBoxFormsHost()
        {
            Child = _maskedTextBox;
        }

        public string Text
        {
            get { return _maskedTextBox.Text; }
            set { _maskedTextBox.Text = value; }
        }

        /// <summary>
        /// Gives the keyboard focus to the host and then to the masked text box inside it.
        /// </summary>
        public void SetFocus()
        {
            Focus();
            _maskedTextBox.Focus();
        }
    }
}
