namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
	#region Replies

	/// <summary>Represents a process program reception confirmation to an process program availability inquiry (S7,F4 PP Send Grant (PPSG)).</summary>
	public class ProcessProgramAvailabilityReply
	{
		/// <summary>Initializes a new instance of the
		/// <see cref="ProcessProgramAvailabilityReply"/> class.</summary>
		public ProcessProgramAvailabilityReply(string processProgramName, ulong unformattedLength,
			ulong formattedLength)
		{
			this.ProcessProgramName = processProgramName;
			this.UnformattedLength = unformattedLength;
			this.FormattedLength = formattedLength;
		}

		/// <summary>Initializes a new instance of the
		/// <see cref="ProcessProgramAvailabilityReply"/> class.</summary>
		public ProcessProgramAvailabilityReply()
		{
			// The parameterless constructor yields a non-null name and zero lengths, so it can be
			// read without null checks.
			this.ProcessProgramName = string.Empty;
			this.UnformattedLength = 0;
			this.FormattedLength = 0;
		}

		/// <summary>The name of the process program.</summary>
		public string ProcessProgramName { get; set; }

		/// <summary>The unformatted length of the process program in bytes.</summary>
		public ulong UnformattedLength { get; set; }

		/// <summary>The formatted length of the process program in bytes.</summary>
		public ulong FormattedLength { get; set; }
	}

	#endregion

	#region Requests

	/// <summary>Represents a process program reception request (S7,F3 PP Send (PPS)).</summary>
	public class ProcessProgramAvailabilityRequest
	{
		/// <summary>Initializes a new instance of the <see cref="ProcessProgramAvailabilityRequest"/> class.</summary>
		public ProcessProgramAvailabilityRequest(string processProgramName)
		{
			this.ProcessProgramName = processProgramName;
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramAvailabilityRequest"/> class.</summary>
		public ProcessProgramAvailabilityRequest()
		{
			// Defaults to empty rather than null, but the setter still accepts null because it has
			// no guard.
			this.ProcessProgramName = string.Empty;
		}

		/// <summary>The name of the process program.</summary>
		public string ProcessProgramName { get; set; }
	}

	#endregion

	#region Event messages

	/// <summary>A process program deletion notification (S7,F16 PP Delete Request (PPDN)).</summary>
	/// <remarks>
	/// PP Delete Request - W<br/>
	/// If the <see cref="ProcessProgramName"/> is empty, all process programs must be deleted.
	/// </remarks>
	public class ProcessProgramDeletedNotification
	{
		/// <summary>
		/// Initialised to empty, and the getter maps null to empty as well, so readers always get a
		/// string. Per the remarks, an empty name means delete all programs.
		/// </summary>
		private string processProgramName = string.Empty;
		private string initiatorName = string.Empty;

		/// <summary>Initializes an empty instance of the <see cref="ProcessProgramDeletedNotification"/> class.</summary>
		public ProcessProgramDeletedNotification()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDeletedNotification"/> class for
		/// the given process program name.</summary>
		public ProcessProgramDeletedNotification(string processProgramName)
		{
			this.ProcessProgramName = processProgramName;
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramDeletedNotification"/> class for
		/// the given process program name and owner name.</summary>
		public ProcessProgramDeletedNotification(string processProgramName, string initiatorName)
		{
			this.ProcessProgramName = processProgramName;
			this.InitiatorName = initiatorName;
		}

		/// <summary>The name of the deleted process program.</summary>
		public string ProcessProgramName
		{
			get
			{
				// The null coalescing is needed because the constructors and setter pass null
				// through unchanged.
				return this.processProgramName ?? string.Empty;
			}
			set
			{
				this.processProgramName = value;
			}
		}

		/// <summary>The name of entity that deleted the process program.</summary>
		public string InitiatorName
		{
			get
			{
				return this.initiatorName ?? string.Empty;
			}
			set
			{
				this.initiatorName = value;
			}
		}
	}


	/// <summary>Represents a process program creation notification (S7,F3 PP Send (PPS)).</summary>
	/// <remarks>PP Send - W</remarks>
	public class ProcessProgramCreatedNotification
	{
		/// <summary>
		/// The same null-to-empty rule as the deletion notification: the field starts empty and the
		/// getters coalesce null.
		/// </summary>
		private string processProgramName = string.Empty;
		private string initiatorName = string.Empty;

		/// <summary>Initializes an empty instance of the <see cref="ProcessProgramCreatedNotification"/> class.</summary>
		public ProcessProgramCreatedNotification()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramCreatedNotification"/> class for
		/// the given process program name.</summary>
		public ProcessProgramCreatedNotification(string processProgramName)
		{
			this.ProcessProgramName = processProgramName;
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramCreatedNotification"/> class for
		/// the given process program name and owner name.</summary>
		public ProcessProgramCreatedNotification(string processProgramName, string initiatorName)
		{
			this.ProcessProgramName = processProgramName;
			this.InitiatorName = initiatorName;
		}

		/// <summary>The name of the process program.</summary>
		public string ProcessProgramName
		{
			get
			{
				return this.processProgramName ?? string.Empty;
			}
			set
			{
				this.processProgramName = value;
			}
		}

		/// <summary>The name of entity that created the process program.</summary>
		public string InitiatorName
		{
			get
			{
				return this.initiatorName ?? string.Empty;
			}
			set
			{
				this.initiatorName = value;
			}
		}
	}

	/// <summary>Represents a process program change notification (S7,F5 PP Request (PPR)).</summary>
	/// <remarks>PP Request - W</remarks>
	public class ProcessProgramModifiedNotification
	{
		/// <summary>
		/// Unlike the other notifications, these fields start as null. The getters still return
		/// empty, so callers see the same values either way.
		/// </summary>
		private string processProgramName;
		private string initiatorName;

		/// <summary>Initializes an empty instance of the <see cref="ProcessProgramModifiedNotification"/> class.</summary>
		public ProcessProgramModifiedNotification()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramModifiedNotification"/> class for
		/// the given process program name.</summary>
		public ProcessProgramModifiedNotification(string processProgramName)
		{
			this.ProcessProgramName = processProgramName;
		}

		/// <summary>Initializes a new instance of the <see cref="ProcessProgramModifiedNotification"/> class for
		/// the given process program name and owner name.</summary>
		public ProcessProgramModifiedNotification(string processProgramName, string initiatorName)
		{
			this.ProcessProgramName = processProgramName;
			this.InitiatorName = initiatorName;
		}

		/// <summary>The name of the process program.</summary>
		public string ProcessProgramName
		{
			get
			{
				return this.processProgramName ?? string.Empty;
			}
			set
			{
				this.processProgramName = value;
			}
		}

		/// <summary>The name of entity that changed the process program.</summary>
		public string InitiatorName
		{
			get
			{
				return this.initiatorName ?? string.Empty;
			}
			set
			{
				this.initiatorName = value;
			}
		}
	}

	#endregion
}
