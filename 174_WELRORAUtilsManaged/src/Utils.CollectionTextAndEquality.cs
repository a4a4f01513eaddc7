using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The items as text, separated by ", " ("null" for a null collection or item).
        /// </summary>
        public static string array2a(IEnumerable items)
        {
            if (items == null)
                return "null";
            return string.Join(", ", items.Cast<object>().Select(item => item?.ToString() ?? "null"));
        }

        /// <summary>
        /// True when both dictionaries hold the same keys with equal (Equals) values, or both are null.
        /// </summary>
        public static bool DictionaryEqual<TKey, TValue>(IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> other)
        {
            if (ReferenceEquals(dictionary, other))
                return true;
            if (dictionary == null || other == null || dictionary.Count != other.Count)
                return false;
            foreach (var pair in dictionary)
            {
                if (!other.TryGetValue(pair.Key, out var value) || !EqualityComparer<TValue>.Default.Equals(pair.Value, value))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The items that are not null.
        /// </summary>
        public static IEnumerable<T> RemoveNulls<T>(this IEnumerable<T> items) where T : class
        {
            return items.Where(item => item != null);
        }
    }
}
