using System;
using System.ServiceModel;

namespace WELRORA.CondorCommunication
{
	/// <summary>
	/// unified signatures for both accessing paths (CondorCommunicationACIDiscovery and CondorCommunicationProxyManaged)
	/// whereas CondorCommunicationACIDiscovery can natively understand all types (primitive, string, array of them, enum),
	/// all complex types will be de-/serialized by the Proxy CommunicateLikeCondorExtended
	/// </summary>
	public interface ICommunicateLikeCondorExtended : ICommunicateLikeCondorBase
	{
		/// <summary>
		/// These overloads carry no OperationContract, so the extended wrapper supplies them
		/// locally by calling the base operations with a fixed ignoreTimeouts.
		/// </summary>
		Byte[] SendCommandGetAnswer(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data);
		Byte[] SendCommandGetAnswerWithoutRetries(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data);
		void SendCommand(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data);
	}
}
