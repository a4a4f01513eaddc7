/*
 * Decides whether a detect-surface entry with no Z height comes before a positioned entry in an
 * indexed automation, walking backwards from that entry. Only entries whose item reports a valid
 * position are checked, and only when they sit directly in the automation or in a pattern or
 * pattern-reference container. A container search walks its own items backwards; if it finds
 * nothing, it repeats one level up. The chain ends in the top-level search, which stops at the
 * first positioned item without a valid position.
 */
using AutomationModel.Entries;
using System.Linq;
using WELRORA.MoveApi;

namespace AutomationModel.Helpers
{
    public static class DetectSurfaceHelpers
    {
        /// <summary>
        /// A null entry, an item without a position or with an invalid one, or any other kind of
        /// parent gives false.
        /// </summary>
        public static bool LocateDetectSurfaceBeforeIndexedEntry(IndexedAutomationEntry indexedentry)
        {
            if (indexedentry is not null && indexedentry.Item is IAutomationEntryWithPosition iap)
            {
                iap.GetPosition(out _, out bool isValidPosition);

                if (isValidPosition)
                {
                    if (indexedentry.Parent is IndexedAutomation ia)
                    {
                        //this entry is in the indexedautomation
                        return LocateDetectSurfaceBeforeIndexedEntryInAutomation(indexedentry, ia);
                    }
                    if (indexedentry.Parent.Item is PatternEntry || indexedentry.Parent.Item is PatternReference)
                    {
                        //this is in a pattern or pattern reference container
                        return LocateDetectSurfaceBeforeIndexedEntryInContainer(indexedentry, indexedentry.Parent);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the level-0 part of the entry's index path, which for a nested entry is its
        /// top-level ancestor's slot. It walks from there down to slot 0, and an index at or beyond
        /// the item count gives false.
        /// </summary>
        private static bool LocateDetectSurfaceBeforeIndexedEntryInAutomation(IndexedAutomationEntry indexedentry, IndexedAutomation indexedautomation)
        {
            bool locateddetectsurfacebefore = false;

            var ica = indexedautomation.ContainerItems;
            if (ica is not null && ica.Count > 0)
            {
                int index = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), 0);
                if (index < ica.Count)
                {
                    for (int i = index; i >= 0; i--)
                    {
                        var automationentry = ica[i];
                        if (automationentry is not null)
                        {
                            if (automationentry.Item is IAutomationEntryWithPosition iap)
                            {
                                iap.GetPosition(out _, out bool isvalidposition);

                                // A positioned item with an invalid position ends the search with
                                // false, even if a detect surface lies further back.
                                if (!isvalidposition)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // The entry itself is skipped. A detect surface counts only when
                                // GetDetectSurfaceZHeight reports null; one with a height is
                                // passed over.
                                if (automationentry.Index != indexedentry.Index)
                                {
                                    if (automationentry.Item is DetectSurfaceEntry dse)
                                    {
                                        dse.GetDetectSurfaceZHeight(out double? dh);

                                        if (dh is null)
                                        {
                                            locateddetectsurfacebefore = true;
                                        }
                                    }
                                }
                            }

                            if (locateddetectsurfacebefore)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return locateddetectsurfacebefore;
        }

        /// <summary>
        /// A null entry or container gives false, which also ends the climb when a container has no
        /// parent.
        /// </summary>
        private static bool LocateDetectSurfaceBeforeIndexedEntryInContainer(IndexedAutomationEntry indexedentry, IndexedAutomationEntryContainer indexedcontainer)
        {
            int containerindentation = 0;
            bool locateddetectsurfacebefore = false;

            if (indexedentry is not null && indexedcontainer is not null)
            {
                // The entry's slot is read at one less than the container's index-path length, so
                // a container whose path has two parts reads level 1 of the entry's path.
                containerindentation = indexedcontainer.GetIndex().Count - 1;
                var ics = indexedcontainer.ContainerItems;

                if (ics is not null && ics.Count > 0)
                {
                    int itemslevelindex = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), containerindentation);

                    if (itemslevelindex < ics.Count)
                    {
                        for (int i = itemslevelindex; i >= 0; i--)
                        {
                            var automationentry = ics[i];

                            if (automationentry is not null)
                            {
                                if (automationentry.Item is IAutomationEntryWithPosition iap)
                                {
                                    iap.GetPosition(out _, out bool isvalidpoint);
                                    // Within a container, the search stops at a valid position other
                                    // than the entry's own, which is the opposite of the rule at the top level.
                                    if (isvalidpoint && automationentry.Index != indexedentry.Index)
                                    {
                                        // This break only ends the walk at this level; if nothing
                                        // was found, the climb below still runs.
                                        break;
                                    }
                                }
                                else
                                {
                                    if(automationentry.Index != indexedentry.Index)
                                    {
                                        if (automationentry.Item is DetectSurfaceEntry dse)
                                        {
                                            dse.GetDetectSurfaceZHeight(out double? dh);

                                            if (dh is null)
                                            {
                                                locateddetectsurfacebefore = true;
                                            }
                                        }
                                    }
                                }

                                if (locateddetectsurfacebefore)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // The same entry is passed up, so each higher level starts from that level's
                // position in the entry's index path.
                if (!locateddetectsurfacebefore)
                {
                    if (indexedcontainer is IndexedAutomation ia)
                    {
                        locateddetectsurfacebefore = LocateDetectSurfaceBeforeIndexedEntryInAutomation(indexedentry, ia);
                    }
                    else
                    {
                        locateddetectsurfacebefore = LocateDetectSurfaceBeforeIndexedEntryInContainer(indexedentry, indexedcontainer.Parent);
                    }
                }
            }

            return locateddetectsurfacebefore;
        }
    }
}
