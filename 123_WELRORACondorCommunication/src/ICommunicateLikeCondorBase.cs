using System;
using System.ServiceModel;

namespace WELRORA.CondorCommunication
{
	/// <summary>
	/// This interface is exclusively meant to unify CondorCommunicationProxyManaged and CondorCommunicationACIDiscovery since we need
	/// them both as wrappers for using the lifetime managed remote object (http singleton here), ACIDiscovery will not be used in any case since WCF is much easier to handle with
	/// </summary>
	[ServiceContract]
	public interface ICommunicateLikeCondorBase
	{
		/// <summary>
		/// Every member is a WCF operation, so signatures, out parameters and enum types form the
		/// wire contract. Changing them breaks existing clients.
		/// </summary>
		[OperationContract]
		Boolean GetCommunicationStatus(out Boolean toolProtectionError);
		/// <summary>
		/// The ignoreTimeouts flag is passed through to the implementation and has no default here.
		/// </summary>
		[OperationContract]
		// -----------------------------------------------------------------------
		void SendCommand(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data, Boolean ignoreTimeouts);
		[OperationContract]
		Byte[] SendCommandGetAnswer(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data, Boolean ignoreTimeouts);
		/// <summary>
		/// lockTime is a TimeSpan; BaseCondorCommunication.msecLockTimeSendCommandNoWait gives 400
		/// ms as a millisecond count.
		/// </summary>
		[OperationContract]
		void SendCommandNoWait(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data, TimeSpan lockTime);
		[OperationContract]
		Boolean CommunicationOk();
		[OperationContract]
		void ChangeCommunicationParameters(Boolean checkTransmissionOfCmdParameters);
	}
}
