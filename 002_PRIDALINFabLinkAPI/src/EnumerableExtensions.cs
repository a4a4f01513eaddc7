using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API
{
    internal static class EnumerableExtensions
    {
        /// <summary>Runs the action for each item, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
