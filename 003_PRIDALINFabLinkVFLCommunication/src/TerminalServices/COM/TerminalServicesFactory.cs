using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices.COM
{
	/// <summary>
	/// Represents the factory that creates terminal service protocols for host communication
	/// </summary>
	[ComVisible(true)]
	[System.Runtime.InteropServices.Guid("0924BDEE-03CB-47E5-B55E-20E12FAFE2BD")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("PRIDALIN.FabLink.VFLCommunication.TerminalServices.COM.TerminalServicesFactory")]
	public class TerminalServicesFactory : ITerminalServicesFactory
	{
		/// <inheritdoc/>
		public ITerminalServices Create(IVFLCommunicationClient communication, short terminalId)
		{
			// Each call builds a new adapter that registers its own handlers on the client's
			// provider.
			return new TerminalServices(communication, terminalId);
		}
	}
}
