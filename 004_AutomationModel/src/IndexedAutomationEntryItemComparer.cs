/*
 * Sorts automation entries by their index paths and hands the element-by-element comparison to
 * IndexComparer.
 */
using System.Collections.Generic;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Class to sort the automation entries.
    /// </summary>
    public class IndexedAutomationEntryItemComparer : IComparer<IndexedAutomationEntry>
    {
        /// <summary>
        /// Method used to sort the automation entries
        /// </summary>
        /// <param name="indexitemx"></param>
        /// <param name="indexitemy"></param>
        /// <returns></returns>
        public int Compare(IndexedAutomationEntry indexitemx, IndexedAutomationEntry indexitemy)
        {
            // Null entries sort first, matching how IndexComparer treats null lists.
            if (indexitemx == null && indexitemy == null)
                return 0;

            if (indexitemx == null && indexitemy != null)
                return -1;

            if (indexitemx != null && indexitemy == null)
                return 1;

            // Entries that are equal by Equals are reported equal without fetching their indexes.
            if (indexitemx.Equals(indexitemy))
                return 0;

            // The indexes are the GetIndex lists, so an entry at {2,1} sorts after one at {2} and
            // before one at {3}.
            var indexitemxindex = indexitemx.GetIndex();
            var indexitemyindex = indexitemy.GetIndex();

            var indexcomparer = new IndexComparer();
            var retval = indexcomparer.Compare(indexitemxindex, indexitemyindex);

            return retval;
        }
    }
}
