using System;

namespace WELRORA.SigmaTek.Base
{
	/// <summary>
	/// leadframe loader must be switched to automatic mode
	/// </summary>
	[Serializable]
	public class LeadframeLoaderIsInManualModeException : SigmaTekException
	{
		/// <summary>
		/// Error code for this exception. Both constructors pass the same value directly to
		/// SigmaTekException, so if the code changes, update this constant and both base calls
		/// together to keep them matching.
		/// </summary>
		private const ApplicationErrors applicationError = ApplicationErrors.LeadframeLoaderIsInManualMode;

		/// <summary>
		/// Creates a new LeadframeLoaderIsInManualModeException object.
		/// </summary>
		public LeadframeLoaderIsInManualModeException(string message) : base(message, ApplicationErrors.LeadframeLoaderIsInManualMode)
		{
		}

		/// <summary>
		/// Creates a new LeadframeLoaderIsInManualModeException object.
		/// </summary>
		public LeadframeLoaderIsInManualModeException(string message, Exception inner)
			: base(message, ApplicationErrors.LeadframeLoaderIsInManualMode, inner)
		{
		}

	}
}
