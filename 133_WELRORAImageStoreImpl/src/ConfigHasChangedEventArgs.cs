using System;

namespace WELRORA.ImageStoreImpl
{
	/// <summary>
	/// Raised by UserControlEepromProgramming after the stored configuration was restored or
	/// cleared, so the views showing it reload.
	/// </summary>
	public class ConfigHasChangedEventArgs : EventArgs
	{
	}
}
