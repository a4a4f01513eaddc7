/*
 * Groups the fallback settings (a force difference, an overtravel distance and an optional surface
 * clean with its own parameters) as a serializable object that can also build a window for editing
 * itself.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
  [Serializable()]
  public class FallbackParameters
  {
    public double ForceDifference { get; set; }

    public double OvertravelDistance { get; set; }

    public bool EnableCleanSurface { get; set; }

    public CleanSurfaceParameters cleanSurfaceParameters { get; set; }

    public override String ToString()
    {
      return WELRORA.UtilsManaged.Utils.AnyClassToString(this);
    }

    private UserControlFallbackParameters GetUserControlEdit()
    {
      return new UserControlFallbackParameters()
            {
              DataContext = this
            };
    }

    /// <summary>
    /// Returns the OK/Cancel window unshown, with the editing control bound to this instance
    /// through its DataContext, so the caller decides how to display it.
    /// </summary>
    public Window GetWindowEdit(Window ownerWindow)
    {

      WindowGenericUserControlContainerWithOkCancel windowEditParameters = new WindowGenericUserControlContainerWithOkCancel(ownerWindow, MessageBoxButton.OKCancel)
      {
        Title = "Fallback Parameters"
      };
      windowEditParameters.AddUserControl(this.GetUserControlEdit());
      return windowEditParameters;
    }
  }
}
