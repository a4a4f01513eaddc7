/*
 * Describes the five kinds of input control a form field can use, and answers whether a given kind
 * accepts an input mask. FieldControlTypes.GenerateFieldControlTypes builds the list once, when
 * FormField's static field is first initialized. ControlTypeHasMask then looks entries up in that
 * shared list. Each entry pairs a type number with an operator-facing description, a resource
 * image path and three Visibility flags. The flags tell which extras the type shows: a mask, item
 * images or a date picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Form Field Class
    /// Used to keep track of code that cannot be added as a DependencyProperty.
    /// </summary>
    public class FormField
    {
        #region FormField StaticFunctions
        /// <summary>
        /// Static Function to determine whether the set ControlType can have an Inputmask.
        /// </summary>
        /// <param name="controltypenr">Selected ControlType Number</param>
        /// <returns>Whether the ControlType can have an Inputmask or not</returns>
        public static Boolean ControlTypeHasMask(Byte controltypenr)
        {
            Boolean hasmask = false;
            // List.Find returns null when no entry satisfies the predicate built from
            // controltypenr, and the null check then leaves hasmask false. The calendar type's
            // entry has FieldControlMask Collapsed, so it also gives false; the four other entries
            // give true.
            FieldControlType type = FormField.FieldControlTypesList.Find(Predicates.ByControlType(controltypenr));
            if (type != null && (type.FieldControlMask == Visibility.Visible))
            {
                hasmask = true;
            }
            return hasmask;
        }
        #endregion
        #region Second Coding Section
        /// <summary>
        /// Used to store the generated Control Types.
        /// </summary>
        public static List<FieldControlType> FieldControlTypesList = FieldControlTypes.GenerateFieldControlTypes();
        #endregion
    }
    #region Third Coding Section
    /// <summary>
    /// FieldControlTypes Class
    /// Used to generate the different options for ListBox items.
    /// </summary>
    public class FieldControlTypes
    {
        /// <summary>
        /// Function used to generate the ControlTypesList.
        /// </summary>
        public static List<FieldControlType> GenerateFieldControlTypes()
        {
            // Returns a new list on every call, with entries in type-number order 0 to 4 and each
            // number used once. Only type 2 shows item images and only type 4 shows the date
            // picker. Type 4 is also the only type with the mask hidden.
            return new List<FieldControlType>()
            {
                new FieldControlType()
                    { 
                        FieldControlTypeNr = 0, 
                        FieldControlTypeName = "Operator can select or add a new item for this field.",
                        FieldControlImage = "Resources/comboedit.png",
                        FieldControlMask = Visibility.Visible,
                        FieldItemImage = Visibility.Collapsed,
                        FieldDatePicker = Visibility.Collapsed
                    },
                new FieldControlType() 
                    { 
                        FieldControlTypeNr = 1, 
                        FieldControlTypeName = "Operator can only select the available items for this field.",
                        FieldControlImage = "Resources/combo.png",
                        FieldControlMask = Visibility.Visible,
                        FieldItemImage = Visibility.Collapsed,
                        FieldDatePicker = Visibility.Collapsed
                    },
               new FieldControlType() 
                    { 
                        FieldControlTypeNr = 2, 
                        FieldControlTypeName = "Operator can only select the available items for this field. Images are used to support the operator.",
                        FieldControlImage = "Resources/comboimage.png",
                        FieldControlMask = Visibility.Visible,
                        FieldItemImage = Visibility.Visible,
                        FieldDatePicker = Visibility.Collapsed
                    },
                new FieldControlType() 
                    { 
                        FieldControlTypeNr = 3, 
                        FieldControlTypeName = "Operator can only add a new item. Existing items are not accepted.",
                        FieldControlImage = "Resources/textbox.png",
                        FieldControlMask = Visibility.Visible,
                        FieldItemImage = Visibility.Collapsed,
                        FieldDatePicker = Visibility.Collapsed
                    },
                new FieldControlType() 
                    { 
                        FieldControlTypeNr = 4, 
                        FieldControlTypeName = "Operator can select a date from the displayed calendar.",
                        FieldControlImage = "Resources/calendar.png",
                        FieldControlMask = Visibility.Collapsed,
                        FieldItemImage = Visibility.Collapsed,
                        FieldDatePicker = Visibility.Visible
                    }
          };
        }
    }
    #endregion
}
