using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	/// <summary>
	/// Force to touchdown should be relatively small.
	/// </summary>
	[ComVisible(false)]
	public class NonDestructiveParameters
	{
		/// <summary>
		/// Kept small, because this class is for a force test that should not damage the surface.
		/// </summary>
		public double force { get; set; }
		public double holdTime { get; set; }
		public override string ToString()
		{
			return Utils.AnyClassToString(this);
		}

		// to be placed on a window, to be shown for edit purpose.
		private UserControlNonDestructiveParameters GetUserControlEdit()
		{
			UserControlNonDestructiveParameters uc = new UserControlNonDestructiveParameters();
			// The control binds directly to this instance, so edits change it in place. Pressing
			// Cancel does not undo them here.
			uc.DataContext = this;
			return uc;
		}

		// to be displayed as a dialog.
		public Window GetWindowEdit(Window owner)
		{
			// Only builds the window. The caller shows it and handles the OK or Cancel result.
			WindowGenericUserControlContainerWithOkCancel w = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel);
			w.Title = "Non Destructive Parameters";
			w.AddUserControl(GetUserControlEdit());
			return w;
		}
	}
}
