using System.Collections.Generic;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.ViewModels
{
    /// <summary>Adding a whole list of commands to the editor's command list.</summary>
    internal static class AsyncObservableCollectionExtensions
    {
        /// <summary>
        /// Appends the items in order. The collection raises its change notifications per item,
        /// whatever disableNotificationWhileAdding says: it offers no way to hold them back.
        /// </summary>
        public static void AddRange<T>(this AsyncObservableCollection<T> collection, IEnumerable<T> items, bool disableNotificationWhileAdding = false)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
