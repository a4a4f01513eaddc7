using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRORA.FrontEnd
{
    internal static class ListExtensions
    {
        /// <summary>
        /// Sorts the list in place (also an ObservableCollection, item by item).
        /// </summary>
        internal static void Sort<T>(this IList<T> list, Comparison<T> comparison)
        {
            var sorted = list.ToList();
            sorted.Sort(comparison);
            for (int i = 0; i < sorted.Count; i++)
            {
                list[i] = sorted[i];
            }
        }
    }
}
