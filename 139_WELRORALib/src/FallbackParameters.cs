/*
 * Serializable settings for a pull's fallback step: a force difference, an overtravel distance,
 * and an optional clean-surface step that carries its own velocity. GetWindowEdit puts an editor
 * control, whose data context is this same object, into an OK/Cancel window and returns that
 * window without showing it.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	[Serializable]
	public class FallbackParameters
	{
		// Properties
        
		public double ForceDifference { get; set; }
        
		public double OvertravelDistance { get; set; }
        
		public bool EnableCleanSurface { get; set; }

		public CleanSurfaceParameters cleanSurfaceParameters { get; set; }

		// Methods
		public override string ToString()
		{
			return Utils.AnyClassToString (this);
		}
          private UserControlFallbackParameters GetUserControlEdit()
          {
               var fallbackParameters = new UserControlFallbackParameters();
               fallbackParameters.DataContext = this;
               return fallbackParameters;
          }

		public Window GetWindowEdit(Window ownerWindow)
		{
               var window = new WindowGenericUserControlContainerWithOkCancel(ownerWindow, MessageBoxButton.OKCancel);
			window.Title = "Fallback Parameters";
			window.AddUIElement(GetUserControlEdit());
          
			return window;
		}
	}
}
