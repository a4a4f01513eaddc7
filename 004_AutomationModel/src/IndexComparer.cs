/*
 * Orders integer index paths lexicographically, the way nested outline numbers such as 1, 1.2 and
 * 2 sort.
 */
using System.Collections.Generic;

namespace AutomationModel
{
    /// <summary>
    /// Class used to sort list of indexes e.g.
    /// {1,3,2,4,7,5}
    /// </summary>
    public class IndexComparer : IComparer<List<int>>
    {
        public int Compare(List<int> indexx, List<int> indexy)
        {
            // Null lists sort before any list, and two nulls are equal.
            if (indexx == null && indexy == null)
                return 0;

            if (indexx == null && indexy != null)
                return -1;

            if (indexx != null && indexy == null)
                return 1;

            var indexxLength = indexx.Count;
            var indexyLength = indexy.Count;

            var minLength = indexxLength > indexyLength ? indexyLength : indexxLength;

            // The first differing position decides. For example, {1,4} against {1,3,2} gives 1
            // because 4 > 3.
            for (int entryCount = 0; entryCount < minLength; entryCount++)
            {
                int x = indexx[entryCount];
                int y = indexy[entryCount];
                if (x < y)
                    return -1;

                if (x > y)
                    return 1;
            }

            // When one list is a prefix of the other, the shorter sorts first, so {1,3} comes
            // before {1,3,2}.
            if (indexxLength < indexyLength)
                return -1;

            if (indexxLength > indexyLength)
                return 1;


            return 0;
        }
    }
}
