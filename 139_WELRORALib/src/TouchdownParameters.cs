/*
 * Settings for finding a surface by touchdown: how far and how fast to back off first, how fast
 * and how far to approach, a sensitivity, and a retreat speed afterwards. The constructor seeds
 * three values, GetGeneralPurposeDefaults sets all six, and Validate fills the other three from
 * the approach speed or a fixed distance when they are still zero.
 */
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	public class TouchdownParameters
	{
        // Properties
		public double distanceToMoveAwayFromSurfacePriorToTouchdown { get; set; }
		public double velocityMovingFromSurfaceBeforeTouchdown { get; set; }
        public double sensitivity { get; set; }
		public double maxDistance { get; set; }
		public double velocityMovingToSurface { get; set; }
		public double velocityMovingFromSurfaceAfterTouchdown { get; set; }

        // Methods
        private UserControlTouchdownParameters GetUserControlEditTouchdownParameters(MachineParameters machineParameters)
        {
              return new UserControlTouchdownParameters(this, machineParameters);
        }

        public Window GetWindowEditTouchdownParameters(Window owner, MachineParameters machineParameters)
        {
              var window			    = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel);
              window.Title		      = "Touchdown Parameters";
              window.AddUIElement(GetUserControlEditTouchdownParameters(machineParameters));
            
              return window;
        }

        public TouchdownParameters()
		{
			// Properties not set here start at 0, which Validate later replaces.
			this.sensitivity     = 1.0;													// 0.0 .. 1.0
			this.maxDistance     = 0.75e-3;					// [m]
			this.velocityMovingToSurface= 20e-6;			// [m/s]
		}

	    public static TouchdownParameters GetGeneralPurposeDefaults()
		{
			var touchDownParameters = new TouchdownParameters();
			touchDownParameters.distanceToMoveAwayFromSurfacePriorToTouchdown = 50e-6;
			touchDownParameters.velocityMovingFromSurfaceBeforeTouchdown = 60e-6;
			// 2/19 is about 0.105, inside the 0 to 1 range noted in the constructor.
			touchDownParameters.sensitivity = 2.0/19;
			touchDownParameters.maxDistance = 5.0e-3;
			touchDownParameters.velocityMovingToSurface = 2e-3;
			touchDownParameters.velocityMovingFromSurfaceAfterTouchdown = 200e-6;

            return touchDownParameters;
		}

		/// <summary>
		/// Derives the zero speeds from velocityMovingToSurface. With 2e-3 m/s, the retreat after
		/// touchdown becomes 2e-4 and the back-off before touchdown becomes 6e-3. Only exact zeros
		/// are replaced, so call it after the approach speed is set.
		/// </summary>
		public void Validate()
		{
            if (velocityMovingFromSurfaceAfterTouchdown == 0) velocityMovingFromSurfaceAfterTouchdown = velocityMovingToSurface/ 10;
			if (velocityMovingFromSurfaceBeforeTouchdown == 0) velocityMovingFromSurfaceBeforeTouchdown = velocityMovingToSurface * 3;
			if (distanceToMoveAwayFromSurfacePriorToTouchdown == 0) distanceToMoveAwayFromSurfacePriorToTouchdown = 50e-6;
		}

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }
	}
}
