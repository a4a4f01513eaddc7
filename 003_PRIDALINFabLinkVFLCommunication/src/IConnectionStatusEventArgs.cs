using System.Runtime.InteropServices;
namespace PRIDALIN.FabLink.VFLCommunication
{
	/// <summary>
	/// COM-visible view of the connection status arguments; the fixed Guid keeps the interface
	/// identity stable for COM clients.
	/// </summary>
	[ComVisible(true)]
    [Guid("DDA004D1-62DF-4839-96ED-E11B5F98B349")]
    public interface IConnectionStatusEventArgs
	{		
		/// <summary>
		/// Get the connection status
		/// </summary>
		bool BConnectionStatus
		{
			get;
		}
	}
}
