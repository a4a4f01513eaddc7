/*
 * Describes one selectable field control type, with its number, tooltip and image, for display in
 * a list. Only FieldControlMaskVisibility raises PropertyChanged, so later changes to the other
 * properties are not announced to bindings.
 */
using System.Windows;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public class FieldControlType : SimpleINotifyPropertyChangedImplementation
    {
        System.Windows.Visibility _fieldControlMaskVisibility;

        public byte ControlTypeNr { get; set; }
        /// <summary>
        /// Hover tooltip in list to select the controltype.
        /// </summary>
        public string ControlTooltip { get; set; }

        public string ControlImage { get; set; }

        public Visibility FieldControlMaskVisibility
        {
            get
            {
                return _fieldControlMaskVisibility;
            }
            set
            {
                // The notification is raised only on a real change, so assigning the same
                // visibility again triggers no refresh.
                if (_fieldControlMaskVisibility != value)
                {
                    _fieldControlMaskVisibility = value;
                    OnPropertyChanged("FieldControlMaskVisibility");
                }
            }
        }

        public Visibility FieldItemImage { get; set; }
    }
}
