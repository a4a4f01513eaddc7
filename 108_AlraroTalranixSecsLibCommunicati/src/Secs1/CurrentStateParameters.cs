namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Both fields are static, so this state covers the whole process rather than one port.
	/// </summary>
	class CurrentStateParameters
	{
		/// <summary>
		/// Settings for a single transmission
		/// </summary>
		private static bool m_bSendRequest;
		/// <summary>
		/// Counts send attempts; a caller can compare it with RetryLimit.
		/// </summary>
		private static int m_tries;

		/// <summary>
		/// Requests to send bytes to an Eq
		/// </summary>
		public static bool SendRequest
		{
			get
			{
				return m_bSendRequest; 
			}

			set
			{
				m_bSendRequest = value; 
			}
		}

		/// <summary>
		/// Tries at sending bytes
		/// </summary>
		public static int Tries
		{
			get
			{
				return m_tries; 
			}

			set
			{
				m_tries = value; 
			}
		}
	}
}
