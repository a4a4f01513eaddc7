/*
 * Treats two measurements as equal when their SampleNr values match, so a set or LINQ Distinct
 * keeps one measurement per sample. Two nulls count as equal, and a null measurement hashes to
 * zero.
 */
using System.Collections.Generic;
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels
{
	public class DistinctSamplesFromMeasurementsComparer : IEqualityComparer<ISPCMeasurement>
	{
		public bool Equals(ISPCMeasurement x, ISPCMeasurement y)
		{
			if (x == null && y != null)
				return false;
			if (x != null && y == null)
				return false;
			if (x == null || y == null)
				return true;

			return x.SampleNr == y.SampleNr;
		}

		public int GetHashCode(ISPCMeasurement obj)
		{
			if (obj != null)
				return obj.SampleNr.GetHashCode();
			return default(int);
		}
	}
}
