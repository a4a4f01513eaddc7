/*
 * Searches the tree of indexed automation containers and summarises it. Lookups either walk upward
 * through Parent to the enclosing IndexedAutomation, or go depth-first down through ContainerItems
 * to find the indexed entry that wraps a given AutomationEntry. GetValidContainer maps a
 * matrix-element container to its sibling matrix container. The matrix scan records, for each
 * nesting level, the first matrix-element container whose row or column equals a selection value.
 * GetCurrentIndexForLevel reads one level of a multi-level index and returns int.MaxValue for a
 * level that is absent.
 */
using System.Collections.Generic;
using System.Linq;
using AutomationModel.Entries;

namespace AutomationModel.Helpers
{
    public static class IndexedAutomationHelpers
    {
        /// <summary>
        /// Gets the first indexed automation parent of an IndexedAutomationEntry item
        /// </summary>
        /// <param name="indexedentry"></param>
        /// <returns></returns>
        internal static IndexedAutomation GetIndexedAutomationParent(IndexedAutomationEntry indexedentry)
        {
            // The entry must not be null. The parent chain is followed until an IndexedAutomation
            // appears, and null is returned once a parent is null.
            if (indexedentry.Parent != null)
            {
                if (indexedentry.Parent is IndexedAutomation indexedautomation)
                {
                    return indexedautomation;
                }

                return GetIndexedAutomationParent(indexedentry.Parent);
            }

            return null;
        }

        /// <summary>
        /// Recursive function which goes down all container entries searching for specified AutomationEntry and its enclosing container IndexedAutomationEntry which is then returned.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="indexedcontainer"></param>
        /// <returns></returns>
        private static IndexedAutomationEntry GetIndexedAutomationEntryFromIndexedAutomationContainer(AutomationEntry entry, IndexedAutomationEntryContainer indexedcontainer)
        {
            // Direct items are checked before any nested container, so a shallower match wins over
            // a deeper one, and siblings are searched in item order. The comparison uses == on the
            // AutomationEntry. The container's own Item is never compared, only its items.
            if (entry != null && indexedcontainer != null && indexedcontainer.ContainerItems != null && indexedcontainer.ContainerItems.Count > 0)
            {
                IndexedAutomationEntry indexedcontainerentry = indexedcontainer.ContainerItems.FirstOrDefault(i => i.Item == entry);
                if (indexedcontainerentry != null)
                {
                    return indexedcontainerentry;
                }

                var indexedsubcontainers = indexedcontainer.ContainerItems.OfType<IndexedAutomationEntryContainer>();
                if (indexedsubcontainers != null && indexedsubcontainers.Count() > 0)
                {
                    foreach (IndexedAutomationEntryContainer indexedsubcontainer in indexedsubcontainers)
                    {
                        indexedcontainerentry = GetIndexedAutomationEntryFromIndexedAutomationContainer(entry, indexedsubcontainer);
                        if (indexedcontainerentry != null)
                        {
                            return indexedcontainerentry;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The search begins at the automation's items, so an entry wrapped by the
        /// IndexedAutomation itself gives null.
        /// </summary>
        internal static IndexedAutomationEntry GetFirstIndexedAutomationEntryFromEntry(AutomationEntry entry, IndexedAutomation indexedautomation)
        {
            return GetIndexedAutomationEntryFromIndexedAutomationContainer(entry, indexedautomation);
        }

        /// <summary>
        /// Returns the value stored for the given level, or int.MaxValue when the list is null or
        /// shorter than level + 1. For index [2, 5], level 1 gives 5 and level 2 gives
        /// int.MaxValue. A negative level reaches the indexer and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static int GetCurrentIndexForLevel(List<int> index, int level)
        {
            if (index == null || index.Count <= level)
            {
                return int.MaxValue;
            }
            else
            {
                return index[level];
            }
        }

        /// <summary>
        /// This function checks if a related matrix exists, and if one exists it returns the matrix back instead of the matrix element.
        /// This is because some automation operations want to know which matrix the selected matrix element belongs to and others
        /// do not since they only want to know which matrix selected its index matches, thus, this function returns the correct matrix
        /// for the chosen automation element.
        /// </summary>
        /// <param name="currentcontainer"></param>
        /// <returns></returns>
        internal static IndexedAutomationEntryContainer GetValidContainer(IndexedAutomationEntryContainer currentcontainer)
        {
            // Only a container whose Item is a MatrixElementEntry with a non-null Matrix is
            // remapped. It returns the entry among the parent's items whose Item is that matrix,
            // or null if there is none or that entry is not a container. With no parent, or a
            // parent with no items, the container itself is returned. The argument must not be
            // null.
            if (currentcontainer.Item is MatrixElementEntry matrixelemententry)
            {
                MatrixEntry matrix = matrixelemententry.Matrix;
                if (matrix != null)
                {
                    IndexedAutomationEntryContainer parentcontainer = currentcontainer.Parent;
                    if (parentcontainer != null)
                    {
                        var parentcontainerentries = parentcontainer.ContainerItems;
                        if (parentcontainerentries != null && parentcontainerentries.Count > 0)
                        {
                            var matchingsetindexedentry = parentcontainerentries.FirstOrDefault(i => i.Item == matrix);
                            return matchingsetindexedentry as IndexedAutomationEntryContainer;
                        }
                    }
                }
            }

            return currentcontainer;
        }

        /// <summary>
        /// Maps nesting level to the first matrix-element container found at that level. If a
        /// container's items include MatrixElementEntry items, only the first one counts. The
        /// sibling MatrixEntry with the same Name is located, the element is stored under level + 1
        /// if its Row or Column equals selectionMode, and the scan continues inside that matrix
        /// container. Otherwise, every child container that does not implement IHaveOffset is
        /// scanned at level + 1. With selectionMode 1, an element at the root with Row 1 goes under
        /// key 1, and a matching element inside its matrix goes under key 2.
        /// </summary>
        internal static Dictionary<int, IndexedAutomationEntry> MatricesFromIndexedAutomationContainer(IndexedAutomationEntryContainer indexedcontainer, Dictionary<int, IndexedAutomationEntry> indexedmatrixdictionary, int level, int selectionMode)
        {
            if (indexedcontainer == null)
            {
                return null;
            }
            else
            {
                var firstmatrixcontainer = indexedcontainer.ContainerItems?.FirstOrDefault(c => c.Item is MatrixElementEntry);

                if (firstmatrixcontainer != null)
                {
                    if (firstmatrixcontainer.Item is MatrixElementEntry matrixelemententry)
                    {
                        var matchingsetmatrixentry = indexedcontainer.ContainerItems?.FirstOrDefault(c => c.Item is MatrixEntry matrixentry && matrixentry.Name == matrixelemententry.Name);
                        if (matchingsetmatrixentry != null)
                        {
                            if (matchingsetmatrixentry is IndexedAutomationEntryContainer matchingsetmatrixentrycontainer)
                            {
                                if ((matrixelemententry.Row == selectionMode || matrixelemententry.Column == selectionMode) && !indexedmatrixdictionary.ContainsKey(level + 1))
                                {
                                    // The first branch that reports a level keeps it.
                                    indexedmatrixdictionary.Add(level + 1, firstmatrixcontainer);
                                }
                                indexedmatrixdictionary = MatricesFromIndexedAutomationContainer(matchingsetmatrixentrycontainer, indexedmatrixdictionary, level + 1, selectionMode);
                            }
                        }
                    }
                }
                else
                {
                    var containersontainers = indexedcontainer.ContainerItems.Where(c => !(c is IHaveOffset) && c is IndexedAutomationEntryContainer);

                    if (containersontainers != null)
                    {
                        foreach (IndexedAutomationEntry indexedsubcontainerentry in containersontainers)
                        {
                            if (indexedsubcontainerentry is IndexedAutomationEntryContainer indexedsubcontainer)
                            {
                                indexedmatrixdictionary = MatricesFromIndexedAutomationContainer(indexedsubcontainer, indexedmatrixdictionary, level + 1, selectionMode);
                            }
                        }
                    }
                }
            }

            return indexedmatrixdictionary;
        }

        internal static Dictionary<int, IndexedAutomationEntry> MatricesFromIndexedAutomation(IndexedAutomation indexedautomation, int selectionMode)
        {
            if (indexedautomation is IndexedAutomationEntryContainer indexedcontainer)
            {
                // Scanning starts at level 0, so matrix elements directly under the automation get
                // key 1. A null automation yields null.
                return MatricesFromIndexedAutomationContainer(indexedcontainer, new Dictionary<int, IndexedAutomationEntry>(), 0, selectionMode);
            }

            return null;
        }
    }
}
