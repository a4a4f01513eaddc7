using System.Collections.Generic;
using System.Linq;

namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
	#region Requests

	/// <summary>Represents a process program load inquiry request (S7,F1 PP Load Inquiry (PPI)).</summary>
	/// <remarks>PP Load Inquiry - V: ASCII 6 W</remarks>
	public class ProcessProgramLoadInquireRequest
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessProgramLoadInquireRequest"/> class.</summary>
		public ProcessProgramLoadInquireRequest()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramLoadInquireRequest"/> class for the
		/// given process program name and length.</summary>
		public ProcessProgramLoadInquireRequest(string processProgramName, int length)
		{
			this.ProcessProgramName = processProgramName;
			this.Length = length;
		}

		/// <summary>The name of the process program.</summary>
		public string ProcessProgramName { get; set; }

		/// <summary>The length of the process program data in bytes.</summary>
		public int Length { get; set; }
	}

	/// <summary>Represents a process program deletion request (S7,F17 PP Delete Send (PPDR)).</summary>
	public class ProcessProgramDeleteRequest
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDeleteRequest"/> class.</summary>
		public ProcessProgramDeleteRequest()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDeleteRequest"/> class for the
		/// given process program names.</summary>
		public ProcessProgramDeleteRequest(IEnumerable<string> processProgramNames)
		{
			// The enumerable is copied into an array, so later changes to the source do not affect
			// the request. A null argument stays null.
			this.ProcessProgramNames = processProgramNames?.ToArray();
		}

		/// <summary>The name of the process programs to delete. If null, all process programs will be deleted.</summary>
		public string[] ProcessProgramNames { get; set; }
	}

	/// <summary>Represents a process program directory request (S7,F19 Current PP Directory Request (CPDR)).</summary>
	public class ProcessProgramDirectoryRequest
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDirectoryRequest"/> class.</summary>
		public ProcessProgramDirectoryRequest()
		{
		}
	}

	#endregion

	#region Replies

	/// <summary>Represents a process program load request acknowledgement/inquiry reply (S7,F2 PP Load Grant (PPG)).</summary>
	public class ProcessProgramLoadInquireReply
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessProgramLoadInquireReply"/> class.</summary>
		public ProcessProgramLoadInquireReply()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramLoadInquireReply"/> class for the
		/// given acknowledge code.</summary>
		public ProcessProgramLoadInquireReply(ProcessProgramLoadInquireAcknowledgeCode acknowledgeCode)
		{
			this.AcknowledgeCode = acknowledgeCode;
		}

		/// <summary>The acknowledge code of the inquiry.</summary>
		public ProcessProgramLoadInquireAcknowledgeCode AcknowledgeCode { get; set; }
	}

	/// <summary>Represents a process program reception confirmation/deletion reply (S7,F18 PP Delete Acknowledge (PPDA)).</summary>
	public class ProcessProgramDeleteReply
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDeleteReply"/> class.</summary>
		public ProcessProgramDeleteReply()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDeleteReply"/> class for the
		/// given acknowledge code.</summary>
		public ProcessProgramDeleteReply(ProcessProgramDeleteAcknowledgeCode acknowledgeCode)
		{
			this.AcknowledgeCode = acknowledgeCode;
		}
		/// <summary>The acknowledge code of the reply.</summary>
		public ProcessProgramDeleteAcknowledgeCode AcknowledgeCode { get; set; }
	}

	/// <summary>Represents a process program directory response (S7,F20 Current PP Directory (CPD)).</summary>
	public class ProcessProgramDirectoryReply
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDirectoryReply"/> class.</summary>
		public ProcessProgramDirectoryReply()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDirectoryReply"/> class for the
		/// given process program names.</summary>
		public ProcessProgramDirectoryReply(IEnumerable<string> processProgramNames)
		{
			// Copied with ToArray like the delete request; passing null leaves ProcessProgramNames
			// null, not empty.
			this.ProcessProgramNames = processProgramNames?.ToArray();
		}

		/// <summary>The process program names.</summary>
		public string[] ProcessProgramNames { get; set; }
	}

	#endregion
}
