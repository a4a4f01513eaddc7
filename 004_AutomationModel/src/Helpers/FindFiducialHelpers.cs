/*
 * Maintains fiducial state across a tree of indexed automation containers and the entry tree
 * behind it. Recursive walks go downward through ContainerItems to reset or recompute each
 * container's FiducialOK flag, and to gather programmed tool-to-camera offsets for one stage
 * position. Other walks go upward through Parent or GetParent to find the set-fiducial entry that
 * a use-fiducial container refers to, and to collect the fiducial entries visible from a branch.
 * UpdateFiducialOKForAllContainers depends on the private upward search, so a SetFiducialEntry is
 * found only when it sits among the parent's items of a UseFiducialEntry container somewhere in
 * the ancestor chain. UpdateFiducialPositionsAfterDelete prunes a container's stored positions by
 * fiducial name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;
using AutomationModel.Entries;

namespace AutomationModel.Helpers
{
    public static class FindFiducialHelpers
    {
        /// <summary>
        /// Resets FiducialOK on the given container and on every nested container. A null name
        /// resets all of them. A name resets only containers whose Item is a UseFiducialEntry with
        /// exactly that name, but the walk still visits every descendant. A null container does
        /// nothing.
        /// </summary>
        internal static void ClearFiducialOKForAllContainers(IndexedAutomationEntryContainer indexedcontainer, string fiducialname = null)
        {
            if (indexedcontainer != null)
            {
                if (fiducialname == null)
                {
                    indexedcontainer.FiducialOK = false;
                }
                else
                {
                    if (indexedcontainer.Item is UseFiducialEntry usefiducialentry && usefiducialentry.Name == fiducialname)
                    {
                        indexedcontainer.FiducialOK = false;
                    }
                }

                IEnumerable<IndexedAutomationEntryContainer> indexedcontainers = indexedcontainer.ContainerItems?.OfType<IndexedAutomationEntryContainer>();
                if (indexedcontainers != null && indexedcontainers.Count() > 0)
                {
                    foreach (IndexedAutomationEntryContainer indexedautomationcontainer in indexedcontainers)
                    {
                        ClearFiducialOKForAllContainers(indexedautomationcontainer, fiducialname);
                    }
                }
            }
        }

        /// <summary>
        /// Collects ProgrammedToolToCameraOffset from every SetFiducialEntry whose
        /// FiducialCameraPosition equals the given stage position. It checks this container's
        /// direct items first, then nested containers depth-first in item order, and skips null
        /// offsets. The result is a new list built from the accumulated values, while the list
        /// passed in is also appended to, so pass an empty list and use the return value. A null
        /// container returns a copy of the list as given.
        /// </summary>
        internal static List<BasePELVILIAVector> GetToolToCameraOffsetForAutomation(IndexedAutomationEntryContainer indexedautomationcontainer, StagePosition stageposition, List<BasePELVILIAVector> offsets)
        {
            if (indexedautomationcontainer != null)
            {
                List<IndexedAutomationEntry> indexedsetfiducialentries = indexedautomationcontainer.ContainerItems?.Where(c => c.Item is SetFiducialEntry setfiducialentry && setfiducialentry.FiducialCameraPosition == stageposition)?.ToList();
                if (indexedsetfiducialentries != null && indexedsetfiducialentries.Count > 0)
                {
                    foreach (IndexedAutomationEntry indexedentry in indexedsetfiducialentries)
                    {
                        if (indexedentry.Item is SetFiducialEntry setfiducialentry && setfiducialentry.ProgrammedToolToCameraOffset != null)
                        {
                            offsets.Add(setfiducialentry.ProgrammedToolToCameraOffset);
                        }
                    }
                }

                List<IndexedAutomationEntry> indexedautomationcontainers = indexedautomationcontainer.ContainerItems?.Where(c => c is IndexedAutomationEntryContainer)?.ToList();
                if (indexedautomationcontainers != null && indexedautomationcontainers.Count > 0)
                {
                    foreach (IndexedAutomationEntry indexedentry in indexedautomationcontainers)
                    {
                        if (indexedentry is IndexedAutomationEntryContainer indexedcontainer)
                        {
                            // Each recursive call returns a fresh copy, so offsets is reassigned
                            // to carry the accumulated values into the next sibling container.
                            offsets = GetToolToCameraOffsetForAutomation(indexedcontainer, stageposition, offsets);
                        }
                    }
                }
            }
            return new List<BasePELVILIAVector>(offsets);
        }

        /// <summary>
        /// Recomputes FiducialOK for the container and every nested container. For each one, the
        /// upward search finds the nearest SetFiducialEntry matching a UseFiducialEntry on that
        /// container or on an ancestor. The flag then takes FiducialOk from the position
        /// GetFiducialPosition returns for that name, or false if it returns null. If no set entry
        /// matches, the flag is left as it was. For example, a child of a container using fiducial
        /// F1 gets F1's value even though its own item uses no fiducial.
        /// </summary>
        internal static void UpdateFiducialOKForAllContainers(IndexedAutomationEntryContainer indexedcontainer)
        {
            if (indexedcontainer != null)
            {
                IndexedAutomationEntry indexedfiducialentry = FindIndexedEntryWithFiducialFromIndexedContainer(indexedcontainer, false);

                if (indexedfiducialentry != null)
                {
                    if (indexedfiducialentry.Item is SetFiducialEntry setfiducialentry)
                    {
                        FiducialPosition fiducialposition = setfiducialentry.GetFiducialPosition(setfiducialentry.Name);

                        if (fiducialposition == null)
                        {
                            indexedcontainer.FiducialOK = false;
                        }
                        else
                        {
                            indexedcontainer.FiducialOK = fiducialposition.FiducialOk;
                        }
                    }
                }

                IEnumerable<IndexedAutomationEntryContainer> indexedcontainers = indexedcontainer.ContainerItems?.OfType<IndexedAutomationEntryContainer>();
                if (indexedcontainers != null && indexedcontainers.Count() > 0)
                {
                    foreach (IndexedAutomationEntryContainer indexedautomationcontainer in indexedcontainers)
                    {
                        UpdateFiducialOKForAllContainers(indexedautomationcontainer);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the upward search at the entry's parent, so the entry's own Item is never
        /// examined. A null entry, or one without a parent, gives null.
        /// </summary>
        internal static IndexedAutomationEntry FindIndexedEntryWithFiducialFromIndexedEntry(IndexedAutomationEntry indexedentry, bool rotationalfiducialsonly)
        {
            if (indexedentry != null && indexedentry.Parent != null)
            {
                return FindIndexedEntryWithFiducialFromIndexedContainer(indexedentry.Parent, rotationalfiducialsonly);
            }

            return null;
        }

        /// <summary>
        /// Appends the FiducialEntries of each container from the starting point up to the root,
        /// nearest container first, and returns the same list it was given. A container entry
        /// contributes its own entries first; any other entry starts at its parent. A null entry
        /// returns the list unchanged.
        /// </summary>
        internal static List<SetFiducialEntry> FindFiducialEntriesForBranche(AutomationEntry automationentry, List<SetFiducialEntry> fiducialentriesfound)
        {
            if (automationentry is AutomationEntryContainer automationentrycontainer)
            {
                if (automationentrycontainer is AutomationEntryContainer automationentrycontainer2)
                {
                    if (automationentrycontainer2.FiducialEntries != null && automationentrycontainer2.FiducialEntries.Count > 0)
                    {
                        fiducialentriesfound.AddRange(automationentrycontainer2.FiducialEntries);
                    }

                    AutomationEntryContainer parent = automationentrycontainer2.GetParent();

                    if (parent != null)
                    {
                        FindFiducialEntriesForBranche(parent, fiducialentriesfound);
                    }
                }
            }
            else if (automationentry != null)
            {
                AutomationEntryContainer parent = automationentry.GetParent();

                if (parent != null)
                {
                    FindFiducialEntriesForBranche(parent, fiducialentriesfound);
                }
            }

            return fiducialentriesfound;
        }

        /// <summary>
        /// With no name every stored position is removed; with a name the keys of that name are
        /// removed, with or without a cell postfix (see AddFiducialPosition), so "F1" leaves "F10" in place.
        /// </summary>
        internal static void UpdateFiducialPositionsAfterDelete(AutomationEntryContainer entrycontainer, string fiducialname = null)
        {
            if (entrycontainer != null)
            {
                if (fiducialname == null)
                {
                    entrycontainer.FiducialPositions?.Clear();
                }
                else
                {
                    Dictionary<string, FiducialPosition> fiducialpositions = entrycontainer?.FiducialPositions;

                    if (fiducialpositions != null && fiducialpositions.Count > 0)
                    {
                        // Keys are gathered first and removed after the loop, because removing
                        // from a Dictionary while enumerating it throws InvalidOperationException.
                        List<string> removekeys = new List<string>();

                        foreach (var fiducialposition in fiducialpositions)
                        {
                            // The key must end with the name (ordinal, case-sensitive), and the
                            // rest must be zero or more o:, c:, r: digit groups, where c and r may
                            // be negative. With name F1, the keys F1 and o:0c:-1r:2F1 are removed,
                            // while XF1 stays because its prefix X does not match.
                            if (fiducialposition.Key.EndsWith(fiducialname, StringComparison.Ordinal)
                                && Regex.IsMatch(fiducialposition.Key.Substring(0, fiducialposition.Key.Length - fiducialname.Length), @"^(o:\d+c:-?\d+r:-?\d+)*$"))
                            {
                                removekeys.Add(fiducialposition.Key);
                            }
                        }

                        if (removekeys.Count > 0)
                        {
                            foreach (var removekey in removekeys)
                            {
                                entrycontainer.FiducialPositions.Remove(removekey);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up from a container through Parent until it finds a match or reaches the root. At
        /// each level whose Item is a UseFiducialEntry, it takes the first SetFiducialEntry with
        /// the same Name among the parent container's direct items. When rotationalfiducialsonly is
        /// set, that entry must also have EnableRotationalCorrection. No match, or any other kind
        /// of item, moves the search one level up, and a null parent ends it with null.
        /// </summary>
        private static IndexedAutomationEntry FindIndexedEntryWithFiducialFromIndexedContainer(IndexedAutomationEntryContainer indexedcontainer, bool rotationalfiducialsonly)
        {
            IndexedAutomationEntry indexedfiducialentry = null;

            if (indexedcontainer != null)
            {
                if (indexedcontainer.Item is UseFiducialEntry usefiducialentry)
                {
                    if (indexedcontainer.Parent is IndexedAutomationEntryContainer indexedparentcontainer)
                    {
                        if (rotationalfiducialsonly)
                        {
                            indexedfiducialentry = indexedparentcontainer.ContainerItems.FirstOrDefault(i => i.Item is SetFiducialEntry setfiducialentry && setfiducialentry.Name == usefiducialentry.Name && setfiducialentry.EnableRotationalCorrection);
                        }
                        else
                        {
                            indexedfiducialentry = indexedparentcontainer.ContainerItems.FirstOrDefault(i => i.Item is SetFiducialEntry setfiducialentry && setfiducialentry.Name == usefiducialentry.Name);
                        }
                    }
                }

                if (indexedfiducialentry == null)
                {
                    indexedfiducialentry = FindIndexedEntryWithFiducialFromIndexedContainer(indexedcontainer.Parent, rotationalfiducialsonly);
                }
            }

            return indexedfiducialentry;
        }
    }
}
