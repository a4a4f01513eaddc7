/*
 * Describes a request that acts on a given host interface service contract.
 */
namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests {
	// ReSharper disable once InconsistentNaming
	internal interface IServiceRequest {
		void Process(PRIDALIN.FabLink.VFLCommunication.Server.IHostInterfaceContract service);
	}
}
