/*
 * Compares (double, string) tuples by their string alone and ignores the double, so LINQ Distinct
 * keeps the first tuple seen for each string. Two null tuples count as equal, and a null tuple or
 * null string hashes to zero. Both members are explicit interface implementations, so they can
 * only be reached through IEqualityComparer.
 */
using System;
using System.Collections.Generic;

namespace WELRORA.SPCModel.ViewModels
{
	public class DistinctTupleDoubleStringComparer : IEqualityComparer<Tuple<double, string>>
	{
		bool IEqualityComparer<Tuple<double, string>>.Equals(Tuple<double, string> x, Tuple<double, string> y)
		{
			if (x == null && y != null)
				return false;
			if (x != null && y == null)
				return false;
			else
			if (x == null || y == null)
				return true;
			else
				return x.Item2 == y.Item2;
		}

		int IEqualityComparer<Tuple<double, string>>.GetHashCode(Tuple<double, string> obj)
		{
			if (obj != null)
			{
				if (obj.Item2 != null)
					return obj.Item2.GetHashCode();
			}
			return default(int);
		}
	}
}
