/*
 * Holds one field control type: a byte number, a name, an image string and three visibility
 * values, with no constructor logic or validation.
 */
using System.Windows;

namespace WELRORA.CondorSigma
{
    public class FieldControlType
    {
        #region PROPERTIES ===================================================

        public System.Byte FieldControlTypeNr { get; set; }
        public string FieldControlTypeName { get; set; }

        public string FieldControlImage { get; set; }

        /// <summary>
        /// The mask, item image and date picker entries are WPF Visibility values rather than
        /// booleans, so each can also be Hidden or Collapsed.
        /// </summary>
        public System.Windows.Visibility FieldControlMask { get; set; }
        public System.Windows.Visibility FieldItemImage { get; set; }
        public System.Windows.Visibility FieldDatePicker { get; set; }

        #endregion
        #region CONSTRUCTOR ==================================================
        #endregion

    }
}
