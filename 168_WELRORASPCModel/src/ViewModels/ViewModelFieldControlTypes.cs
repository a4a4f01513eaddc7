/*
 * Provides the fixed catalogue of field control types. Each entry pairs a control number with a
 * tooltip, an icon path, and the visibility of the input-mask and item-image columns. A lookup
 * returns the entry for a given number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WELRORA.SPCModel.ViewModels;

public static class ViewModelFieldControlTypes
{
    /// <summary>
    /// List order differs from number order: 5 comes before 4, so the calendar entry is last. Only
    /// the calendar hides the input-mask column, and only type 2 shows item images.
    /// </summary>
    public static IList<FieldControlType> AvailableFieldControlTypes { get; } =
        new List<FieldControlType>
        {
            new FieldControlType {ControlTypeNr = 0, ControlTooltip = Resources.FieldControlType_Select_Add_Text, ControlImage = "../Resources/comboedit.png", FieldControlMaskVisibility = Visibility.Visible, FieldItemImage = Visibility.Collapsed},
            new FieldControlType {ControlTypeNr = 1, ControlTooltip = Resources.FieldControlType_Select_Only_Text, ControlImage = "../Resources/combo.png", FieldControlMaskVisibility = Visibility.Visible, FieldItemImage = Visibility.Collapsed},
            new FieldControlType {ControlTypeNr = 2, ControlTooltip = Resources.FieldControlType_Select_Only_Images_Text, ControlImage = "../Resources/comboimage.png", FieldControlMaskVisibility = Visibility.Visible, FieldItemImage = Visibility.Visible},
            new FieldControlType {ControlTypeNr = 3, ControlTooltip = Resources.FieldControlType_Add_Only_Text, ControlImage = "../Resources/textboxaddonly.png", FieldControlMaskVisibility = Visibility.Visible, FieldItemImage = Visibility.Collapsed},
            new FieldControlType {ControlTypeNr = 5, ControlTooltip = Resources.FieldControlType_Select_Add_Textbox, ControlImage = "../Resources/textbox.png", FieldControlMaskVisibility = Visibility.Visible, FieldItemImage = Visibility.Collapsed},
            new FieldControlType {ControlTypeNr = 4, ControlTooltip = Resources.FieldControlType_Calendar_Text, ControlImage = "../Resources/calendar.png", FieldControlMaskVisibility = Visibility.Collapsed, FieldItemImage = Visibility.Collapsed }
        };

    public static FieldControlType GetFieldControlTypeForControlTypeNr(int controltypenr)
    {
        // First throws InvalidOperationException when no entry has the number, for example 6 or
        // any negative value.
        return AvailableFieldControlTypes.First(f => f.ControlTypeNr == controltypenr);
    }
}
