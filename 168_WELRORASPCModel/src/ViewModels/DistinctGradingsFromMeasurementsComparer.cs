/*
 * Treats two measurements as equal when their ResultcodeIndex values match, so a set or LINQ
 * Distinct keeps one measurement per result code. Two nulls count as equal, and a null measurement
 * or null index hashes to zero.
 */
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels
{
	public class DistinctGradingsFromMeasurementsComparer : System.Collections.Generic.IEqualityComparer<ISPCMeasurement>
	{
		public bool Equals(ISPCMeasurement x, ISPCMeasurement y)
		{
			if (x == null && y != null)
				return false;
			if (x != null && y == null)
				return false;
			else
			if (x == null || y == null)
				return true;
			else
				return x.ResultcodeIndex == y.ResultcodeIndex;
		}

		public int GetHashCode(ISPCMeasurement obj)
		{
			if (obj != null)
			{
				if (obj.ResultcodeIndex != null)
					return obj.ResultcodeIndex.GetHashCode();
			}
			return default(int);
		}
	}
}
