/*
 * View model with no members of its own beyond property-change notification inherited from its
 * base class.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma.ViewModels
{
    public class ViewModelUserGroupSelection : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelUserGroupSelection()
        {
        }
    }
}
