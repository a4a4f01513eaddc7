/*
 * Lets a list of (key, text) pairs be searched like a dictionary. TryGetValue takes the first pair
 * whose key matches, so with duplicate keys the earliest wins. For example, [(3,"A"),(3,"B")] with
 * key 3 yields "A" and true, while key 5 yields string.Empty and false.
 */
using System.Collections.Generic;
using System.Linq;

namespace WELRORA.SecsGemUsingFabLink.Helper
{
    internal static class TupleListExtensions
    {
        public static bool TryGetValue(this IEnumerable<(int Key, string Value)> tuples, int key, out string outValue)
        {
            (int innerKey, string innerOutValue) = tuples.FirstOrDefault(x => x.Key == key);
            if (innerKey == key)
            {
                outValue = innerOutValue;
                return true;
            }
            outValue = string.Empty;
            return false;
        }
    }
}
