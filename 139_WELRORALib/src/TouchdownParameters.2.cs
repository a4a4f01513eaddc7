using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	[ComVisible(false)]
	public class TouchdownParameters
	{
		/// <summary>
		/// move away from surface before touchdown.
		/// </summary>
		public double distanceToMoveAwayFromSurfacePriorToTouchdown { get; set; }
		/// <summary>
		/// move away from surface velocity before touchdown.
		/// </summary>
		public double velocityMovingFromSurfaceBeforeTouchdown { get; set; }
		/// <summary>
		/// encoder counts / dC signal
		/// </summary>
		public double sensitivity { get; set; }
		/// <summary>
		/// begin encoder countes from which capacitor begins count.
		/// </summary>
		public double maxDistance { get; set; }
		/// <summary>
		/// encoder speed to the surface when touchdown
		/// </summary>
		public double velocityMovingToSurface { get; set; }
		/// <summary>
		/// encoder speed to the way back from surface after touchdown is found.
		/// </summary>
		public double velocityMovingFromSurfaceAfterTouchdown { get; set; }

		// to be placed on a window, to be shown for edit purpose.
		private UserControlTouchdownParameters GetUserControlEditTouchdownParameters(MachineParameters machineParameters)
		{
			// The control is given this instance, so edits made in it act on this object rather
			// than on a copy.
			UserControlTouchdownParameters uc = new UserControlTouchdownParameters(this, machineParameters);
			return uc;
		}

		// to be displayed as a dialog.
		public Window GetWindowEditTouchdownParameters(Window owner, MachineParameters machineParameters)
		{
			// Only builds the window. The caller chooses how to show it and what to do with the
			// result.
			WindowGenericUserControlContainerWithOkCancel w = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel);
			w.Title = "Touchdown Parameters";
			w.AddUserControl(GetUserControlEditTouchdownParameters(machineParameters));
			return w;
		}

		/// <summary>
		/// Only sensitivity, maxDistance and velocityMovingToSurface get starting values here. The
		/// other three stay zero until Validate fills them in.
		/// </summary>
		public TouchdownParameters()
		{
			sensitivity = 1; //n counts / n*100 pF change in cap
			maxDistance = 75e-5; //must be much larger than expected offset with cap in contact with surface
			velocityMovingToSurface = 20e-6; // Do not leave as any faster, redone 5/27/16
		}

		/// <summary>
		/// These values are set apart from the constructor's defaults. For example, maxDistance is
		/// 5e-3 here and 75e-5 there, and the approach speed is 2e-3 here and 20e-6 there.
		/// </summary>
		public static TouchdownParameters GetGeneralPurposeDefaults()
		{
			return new TouchdownParameters
			{
			   distanceToMoveAwayFromSurfacePriorToTouchdown = 50e-6, // 10 encoder counts
			   velocityMovingFromSurfaceBeforeTouchdown = 6e-05, //6000 encoder counts/sec
			   sensitivity = 1 / 9.5, // 1/(emperical)
			   maxDistance = 5e-3,
			   velocityMovingToSurface = 2e-3,
			   velocityMovingFromSurfaceAfterTouchdown = 2e-4
			};
		}

		/// <summary>
		/// Fills in only the settings left at zero, deriving them from velocityMovingToSurface, so
		/// call it after that speed is set. With the constructor defaults (20e-6), the return speed
		/// becomes 2e-6 and the pre-touchdown retreat speed 6e-5. Any non-zero value, including a
		/// negative one, is left unchanged.
		/// </summary>
		public void Validate()
		{
			if (velocityMovingFromSurfaceAfterTouchdown == 0) velocityMovingFromSurfaceAfterTouchdown = velocityMovingToSurface / 10;
			if (velocityMovingFromSurfaceBeforeTouchdown == 0) velocityMovingFromSurfaceBeforeTouchdown = velocityMovingToSurface * 3;
			if (distanceToMoveAwayFromSurfacePriorToTouchdown == 0) distanceToMoveAwayFromSurfacePriorToTouchdown = 50e-6;
		}

		/// <summary>
		/// Builds the text from the object's properties, so a new property appears here without
		/// changes.
		/// </summary>
		public override string ToString()
		{
			return Utils.AnyClassToString(this);
		}
	}
}
