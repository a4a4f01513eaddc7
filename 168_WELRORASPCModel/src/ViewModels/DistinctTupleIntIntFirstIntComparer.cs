/*
 * Compares int pairs by their first item alone and ignores the second. A null tuple makes either
 * method throw NullReferenceException.
 */
using System;
using System.Collections.Generic;

namespace WELRORA.SPCModel.ViewModels
{
	public class DistinctTupleIntIntFirstIntComparer : IEqualityComparer<Tuple<int, int>>
	{
		public bool Equals(Tuple<int, int> x, Tuple<int, int> y)
		{
			return x.Item1 == y.Item1;
		}

		public int GetHashCode(Tuple<int, int> obj)
		{
			return obj.Item1.GetHashCode();
		}
	}
}
