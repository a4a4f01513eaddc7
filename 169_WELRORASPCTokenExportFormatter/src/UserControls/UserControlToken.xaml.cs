/*
 * Shows a single Token, bound as DataContext, and lets the user build its format string in
 * WindowFormatString. The dialog starts from the current culture's number format, overlaid with
 * the token's numeric settings. When the dialog is confirmed, the generated format and number
 * settings are written back through the token's properties, so each change also raises Export.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCTokenExportFormatter.UserControls
{
    public partial class UserControlToken : UserControl
    {
        public UserControlToken()
        {
            InitializeComponent();
        }

        public UserControlToken(Token token)
            : this()
        {
            this.DataContext = token;
        }

        /// <summary>
        /// Changes are applied only when the dialog returns true, and the results are read from
        /// static WindowFormatString members, not from the dialog instance.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "Button_Click");

            try
            {

                if (this.DataContext is Token token)
                {
                    // Cloning gives a writable copy of the current culture's format, so settings
                    // the token does not hold follow the user's culture in the dialog.
                    NumberFormatInfo nfi = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();

                    nfi.NumberDecimalSeparator = token.NumericSeparator;
                    nfi.NumberGroupSeparator = token.NumericGroupSeparator;
                    nfi.NumberDecimalDigits = token.NumericDecimalDigits;
                    nfi.NumberGroupSizes = new[] { token.NumericGroupSize };
                    nfi.NumberNegativePattern = token.NumericUsedNegativePattern; //Parentheses, not including spaces (n)

                    WindowFormatString s = new WindowFormatString(nfi);
                    
                    if (s.ShowDialog() == true)
                    {
                        token.Format = WindowFormatString.GeneratedFormat;

                        nfi = WindowFormatString.GeneratedNumberFormat;

                        if (nfi != null)
                        {
                            token.NumericSeparator = nfi.NumberDecimalSeparator;
                            token.NumericGroupSeparator = nfi.NumberGroupSeparator;
                            token.NumericDecimalDigits = nfi.NumberDecimalDigits;
                            
                            // Token keeps a single group size, so only the first entry is copied;
                            // an empty array leaves the old size.
                            if(nfi.NumberGroupSizes.Length > 0)
                            {
                                token.NumericGroupSize = nfi.NumberGroupSizes[0];
                            }
                            
                            token.NumericUsedNegativePattern = nfi.NumberNegativePattern;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}
