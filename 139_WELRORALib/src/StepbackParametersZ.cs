/*
 * Two serializable stepback settings objects: one with only a Z velocity, used by the pull method
 * to return the Z axis to its starting height, and one with Z and Y velocities. Each builds its
 * own editor control with itself as data context and places it in an OK/Cancel window titled
 * 'Stepback Parameters', which is returned unshown.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	[Serializable]
	public class StepbackParametersZ
	{
	    // Properties
		public double velocityZ { get; set; }

		// Methods
		public override string ToString()
		{
			return Utils.AnyClassToString(this);
		}

        private UserControlStepbackParametersZ GetUserControlEdit()
        {
            var stepbackParameters      = new UserControlStepbackParametersZ();
            stepbackParameters.DataContext = this;
            return stepbackParameters;
        }

        public Window GetWindowEdit(Window owner)
		{
			var window		    = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel);
			window.Title		= "Stepback Parameters";
			window.AddUIElement(GetUserControlEdit());
            
			return window;
		}
	}

	/// <summary>
	/// Same as the Z-only class plus a Y velocity. The two types share no base class, so a change
	/// to one does not carry over to the other.
	/// </summary>
	[Serializable]
	public class StepbackParametersZY
	{
	    // Properties
		public double velocityZ { get; set; }
		public double velocityY { get; set; }

		// Methods
		public override string ToString()
		{
			return Utils.AnyClassToString(this);
		}

        private UserControlStepbackParametersZY GetUserControlEdit()
        {
            var stepbackParameters      = new UserControlStepbackParametersZY();
            stepbackParameters.DataContext = this;
            return stepbackParameters;
        }

        public Window GetWindowEdit(Window owner)
		{
			var window		    = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel);
			window.Title		= "Stepback Parameters";
			window.AddUIElement(GetUserControlEdit());
            
			return window;
		}
	}
}
