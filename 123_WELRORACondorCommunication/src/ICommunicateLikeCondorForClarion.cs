using System;
using System.Linq;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorCommunication
{
	/// <summary>
	/// All data to be sent to the CAN/AC2
	/// </summary>
	public class ManagedSendReceivePackage
	{
		/// <summary>
		/// ToString pads this to 8 characters, so bus names line up in logs.
		/// </summary>
		public BusAddress busAddress;
		public Byte nodeAddress;
		public Byte subAddress;
		public Byte command;
		/// <summary>
		/// Data beyond BaseCondorCommunication.NrOfDataBytes (8) bytes is not handled by the board.
		/// </summary>
		public Byte[] dataSent;
		public Byte timeOut;
		public Byte mask;
		// centers around BaseCondorCommunication.ManagedSendReceive()
		// The next will be overwritten with the answer packet data
		public Byte[] dataReceived; 
		// The answer packet status
		public EnCondorCommunicationStatus status; 
		//override -----------------------------------------------------------------------
		override public String ToString()
		// see also NodeReceiveCommunicationStatusEncoding.Write()
		{
			// Byte fields are printed as two-digit hex, e.g. node 5 and command 0x1F give "05 ...
			// 1F".
			return String.Format("{0,8} {1:X2} {2:X2} {3:X2} {4} {5:X2} {6:X2}", busAddress, nodeAddress, subAddress, command, Utils.byteArray2a(dataSent), timeOut, mask);
		}
	}
	/// <summary>
	/// Interface (for remoting and for normal use), mananged unmanaged Proxy for Clarion, P3215
	/// </summary>
	public interface ICommunicateLikeCondorForClarion
	{
		/// <summary>
		/// wrapper for ManagedSendReceive() (see famous non-comment) calling it w/ some unified parameters and updating the status field
		/// all parameters except for dataSent must not be 0 and dataSent dataSent must not be null
		/// assertions will be thrown in this case!
		/// </summary>
		void Send(BusAddress busAddress, Byte nodeAddress, Byte subAddress, 
			Byte command, Byte[] data, Byte timeOut,
			Byte nrORetriesOnHandshakeTimeOut, Boolean checkTransmissionOfCmdParameters, 
			Boolean updateStatus);

		/// <summary>
		/// Returns the status flags, where 0 means success.
		/// </summary>
		EnCondorCommunicationStatus Wait();
		/// <summary> 
		/// calls ManagedReceive() and returns the result in an array
		/// </summary>
		Byte[] Receive(Byte mask);
		/// <summary>
		/// no-argument variant of ccc.GetCommunicationStatus(Byte) -> can be accessed directly from ptp managed
		/// </summary>
		EnCondorCommunicationStatus Status();

		/*****************
		 * PLEASE, PLEASE!
		 * use this method instead of Status()
		 * so that our unit tests are enabled to be more realistic!
		 * ***************/
		/// <summary>
		/// checks if Condor Communication is Ok 
		/// </summary>
		/// <returns>true if communication is Ok</returns>
		Boolean Ok();
		void SendNibble(Byte cmd, Byte nibble);
		Byte ReceiveNibble(Byte cmd, Byte nibble);
		/// <summary>
		/// Managed version of Child/Parent/Node SendReceive for Tcp classes
		/// </summary>
		Byte[] SendReceive
		(
			Byte nrORetriesOnHandshakeTimeOut, Boolean checkTransmissionOfCmdParameters,
			BusAddress busAddress, Byte nodeAddress, Byte subAddress,
			Byte command, Byte[] data, Byte timeOut, Byte mask, ref EnCondorCommunicationStatus status
		);
		/// <summary>
		/// Each package has its dataReceived and status fields overwritten with its own answer.
		/// </summary>
		void MultipleSendReceive(Byte nrORetriesOnHandshakeTimeOut, Boolean checkTransmissionOfCmdParameters, ManagedSendReceivePackage[] packages);
	}
}
