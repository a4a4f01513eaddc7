using System.Collections.Generic;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// The measurement selected on the test screen: its sample and measurement number, its database
	/// row, and the measurements shown with it. A value held in a field, so it needs no construction.
	/// </summary>
	internal struct SelectedMeasurement
	{
		public int sampnr;
		public int measnr;
		public MEAS_Measurements measurement;
		public List<MEAS_Measurements> measurements;
	}
}
