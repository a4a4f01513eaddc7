using System;
using System.Collections;
using System.Linq;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>The items of a list as text, one item a line (for logging).</summary>
        public static string ToString(IEnumerable items)
        {
            return items == null ? string.Empty : string.Join(Environment.NewLine, items.Cast<object>());
        }
    }
}
