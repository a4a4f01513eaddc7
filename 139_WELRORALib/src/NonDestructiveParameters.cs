/*
 * Settings for a non-destructive pull: a force and a hold time, passed with the enable flag to the
 * tester's Pull. GetWindowEdit returns an OK/Cancel window holding an editor control whose data
 * context is this object, and the caller shows it.
 */
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
     public class NonDestructiveParameters
     {
          // Properties
          public double force { get; set; }
          public double holdTime { get; set; }

          // Methods
          public override string ToString()
          {
               return Utils.AnyClassToString(this);
          }
          private UserControlNonDestructiveParameters GetUserControlEdit()
          {
               return new UserControlNonDestructiveParameters { DataContext = this };
          }
          public Window GetWindowEdit(Window owner)
          {
               var window = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel);
               window.Title = "Non Destructive Parameters";
               window.AddUIElement(GetUserControlEdit());

               return window;
          }
     }
}
