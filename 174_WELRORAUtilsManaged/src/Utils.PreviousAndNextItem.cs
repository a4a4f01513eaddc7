using System.Collections.Generic;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The item before item in the list; null for the first item, an item not in the list or
        /// a null list.
        /// </summary>
        public static T GetPreviousItem<T>(IList<T> list, T item) where T : class
        {
            int index = list?.IndexOf(item) ?? -1;
            return index > 0 ? list[index - 1] : null;
        }

        /// <summary>
        /// The item after item in the list; null for the last item, an item not in the list or a
        /// null list.
        /// </summary>
        public static T GetNextItem<T>(IList<T> list, T item) where T : class
        {
            int index = list?.IndexOf(item) ?? -1;
            return index >= 0 && index < list.Count - 1 ? list[index + 1] : null;
        }
    }
}
