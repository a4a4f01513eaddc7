/*
 * Declares the .NET process program management API in message form. Outgoing operations return
 * tasks that complete with the matching reply, while the notify methods report creation,
 * modification or deletion, optionally naming an initiator. Each Register overload installs a
 * handler that answers one request type with a task of its reply and returns an
 * IProcessProgramManagement, which allows chained registrations.
 */
using PRIDALIN.FabLink.VFLCommunication.Messaging;
using System;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
	/// <summary>
	/// Kept out of COM; the COM API with string and byte array arguments lives in the PPM.COM
	/// namespace.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public interface IProcessProgramManagement
	{
		#region Methods

		void NotifyProcessProgramDeletion(string name);

		void NotifyProcessProgramDeletion(string name, string initiator);

		void NotifyProcessProgramCreation(string name);

		void NotifyProcessProgramCreation(string name, string initiator);

		void NotifyProcessProgramModification(string name);

		void NotifyProcessProgramModification(string name, string initiator);

		Task<ProcessProgramLoadInquireReply> InquireProcessProgramUpload(ProcessProgramLoadInquireRequest request);

		Task<ProcessProgramTransferReply> UploadProcessProgram(UnformattedProcessProgramTransferRequest request);

		Task<UnformattedProcessProgramQueryReply> DownloadProcessProgram(UnformattedProcessProgramQueryRequest request);

		Task<ProcessProgramAvailabilityReply> RequestProcessProgramAvailability(ProcessProgramAvailabilityRequest request);

		/// <summary>
		/// Answers availability requests from the other side; the handler builds the reply
		/// asynchronously.
		/// </summary>
		IProcessProgramManagement Register(Func<ProcessProgramAvailabilityRequest, Task<ProcessProgramAvailabilityReply>> handler);

		IProcessProgramManagement Register(Func<ProcessProgramDirectoryRequest, Task<ProcessProgramDirectoryReply>> handler);

		IProcessProgramManagement Register(Func<ProcessProgramDeleteRequest, Task<ProcessProgramDeleteReply>> handler);

		IProcessProgramManagement Register(Func<ProcessProgramLoadInquireRequest, Task<ProcessProgramLoadInquireReply>> handler);

		IProcessProgramManagement Register(Func<UnformattedProcessProgramTransferRequest, Task<UnformattedProcessProgramTransferReply>> handler);

		IProcessProgramManagement Register(Func<UnformattedProcessProgramQueryRequest, Task<UnformattedProcessProgramQueryReply>> handler);

		#endregion
	}
}
