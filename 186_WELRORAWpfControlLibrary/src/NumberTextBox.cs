using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// TextBox that takes only what can make up a number: digits, sign, decimal separators and an
    /// exponent. Typed and pasted text with other characters is refused; parsing stays with the
    /// caller.
    /// </summary>
    public class NumberTextBox : TextBox
    {
        private const string AllowedCharacters = "0123456789+-.,eE";

        public NumberTextBox()
        {
            DataObject.AddPastingHandler(this, OnPasting);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!IsNumberText(e.Text))
            {
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        private static void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(typeof(string)) as string;
            if (text == null || !IsNumberText(text))
            {
                e.CancelCommand();
            }
        }

        private static bool IsNumberText(string text)
        {
            return text.All(c => AllowedCharacters.IndexOf(c) >= 0);
        }
    }
}
