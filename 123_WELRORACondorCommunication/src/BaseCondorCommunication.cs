using System;
using System.Linq;

namespace WELRORA.CondorCommunication
{
	/// <summary>
	/// Status bits of a Condor communication, no bit set means success.
	/// </summary>
	[Flags]
	public enum EnCondorCommunicationStatus : byte
	{
		/// <summary>
		/// Flags can combine, e.g. Checksum|Timeout = 0x03; zero means success.
		/// </summary>
		Checksum = 0x01,
		Timeout = 0x02,
		ProtectionError = 0x04,
		VoltageError = 0x08,
		/// <summary>
		/// The names the parallel port channel reads the same status byte with. No values are
		/// known for the last two; they take the next free bits.
		/// </summary>
		ALL_OK = 0x00,
		COMMAND_PARAMETERS_CORRUPTED = Checksum,
		WATCHDOG_TIMER_TIMEOUT_OCCURRED = Timeout,
		TOOL_PROTECTION_QUIT = ProtectionError,
		COMMAND_STATUS_CORRUPTED = 0x10,
		NEW_ANSWER_IS_READY = 0x20
	}
	/// <summary>
	/// Contains the size of the union 'FromPcToNodeDataStruct' and 'UnionPcNodeDataStruct' in the file 'MessagesPcAndNode.h'.
	/// It is 8 bytes. [Importent: 8 dataBytes because the Condor board can not handle more (returns all 0xFF)]
	/// </summary>
	public static class BaseCondorCommunication
	{
		/// <summary>
		/// 8 dataBytes because the Condor board can not handle more (returns all 0xFF)
		/// </summary>
		public const int NrOfDataBytes = 8;
		public const Byte magicValue = 0x0A;
		public const int msecLockTimeSendCommandNoWait = 400;
		/// <summary>
		/// A retry is advised for any nonzero status except a lone ProtectionError or VoltageError.
		/// Combined flags such as 0x06 still give true.
		/// </summary>
		public static Boolean RetryAdvised(EnCondorCommunicationStatus status, Boolean ignoreTimeOuts)
		{
			switch (status)
			{
				// Zero status is success, so there is nothing to retry.
				case 0:
					return false;
				case EnCondorCommunicationStatus.ProtectionError:
				case EnCondorCommunicationStatus.VoltageError:
					return false;
			}
			// Only an exact Timeout is suppressed; Timeout|Checksum (0x03) still advises a retry.
			if (ignoreTimeOuts && status == EnCondorCommunicationStatus.Timeout)
				return false; // If CheckTransmission is off a Timeout results currently only from a failed CheckTransmission
			return true;
		}
		/// <summary>
		/// Detect changes in the communication line from 0 to !0.0/ from !0 to 0 and log
		/// </summary>
		/// <param name="status"></param>
		/// <param name="previousStatus"></param>
		public static void AnalyzeStatusChanges(EnCondorCommunicationStatus status, EnCondorCommunicationStatus previousStatus, Boolean traceVerbose, Boolean ignoreTimeOuts)
		{
			// As in RetryAdvised, a lone Timeout does not count when time-outs are ignored.
			if (ignoreTimeOuts && status == EnCondorCommunicationStatus.Timeout)
				return;
			AnalyzeStatusChanges(status, previousStatus, traceVerbose);
		}
		public static void AnalyzeStatusChanges(EnCondorCommunicationStatus status, EnCondorCommunicationStatus previousStatus, Boolean traceVerbose)
		{
			Byte condorCommunicationStatus = (Byte)status;
			// Logs every change, including back to 0, and in verbose mode repeats the log for each
			// nonzero status even when it is unchanged.
			if (previousStatus != status || (traceVerbose && condorCommunicationStatus != 0))
            {
                // Shows the byte as two hex digits next to the flag names, e.g. 0x06 gives '06' =
                // ('Timeout, ProtectionError').
                WELRORA.UtilsManaged.Utils.DisplayHeader("Condor Communication Status = '" + condorCommunicationStatus.ToString("X2") + "' = ('" + status + "')");
            }
		}
	}
}
