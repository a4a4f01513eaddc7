using System;
using WELRORA.UtilsManaged;

namespace WELRORA.SecsGemUsingWeitblick
{
	/// <summary>
	/// Snapshot of an error for upstream reporting.
	/// </summary>
	public class SecsGemReportableError
	{
		public DateTimeOffset TimeStamp { get; set; }
		public Exception Ex { get; set; }

		// enables the SecsGemClient to directly pass the error to the Secs handler, without the
		// need to deserialize a Welrora Exception in the Main Application.
		public string CombinedErrorNumber { get; set; }
		public string ErrorString { get; set; }
		// This is of type SecsGemErrorClassification and as such cannot be a part of
		// the IFC interface since ControlWaferTableSIMULATOR project is Asp.net 4.0  but the IFC
		// exists in other projects which do not necessarily be in this target.
		public SecsGemErrorClassification SecsGemErrorClassification { get; set; }

	}
}
