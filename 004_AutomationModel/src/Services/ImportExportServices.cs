/*
 * Prepares automation data for import and export: one helper swaps in an empty RunStorage, and the
 * other rewrites legacy leadframe load entries as a SetLeadframeEntry followed by a
 * UseLeadframeEntry. The rewrite replaces each recognized load entry at its original position and
 * recurses into nested containers. Remote and multiple load entries hand their own children to the
 * new set entry. A plain load entry takes in the sibling entries that follow it, up to and
 * including the next unload entry.
 */
using AutomationModel.Entries;
using System;
using System.Linq;

namespace AutomationModel.Services
{
    public static class ImportExportServices
    {
        public static void ResetRunStorage(Automation automation)
        {
            automation.RunAutomationStorage = new RunStorage();
        }

        public static void ConvertAnyLeadframeLoadEntryToSetUseLeadframeEntries(AutomationEntryContainer container)
        {
            // Iterating a snapshot lets the loop insert into and remove from the live list;
            // entries taken out earlier are still visited, which is why the plain load branch
            // checks for a missing index.
            foreach (var entry in container.AutomationEntries.ToList())
            {
                if (entry is LeadframeLoadRemoteEntry remoteLeadframeEntry)
                {
                    var setLeadframeEntry = new SetLeadframeEntry();
                    setLeadframeEntry.AutomationEntries.AddRange(remoteLeadframeEntry.AutomationEntries);

                    // Testing all leadframes maps to slot 0; otherwise the preselected slot is
                    // kept, e.g. PreselectedSlotNr 3 gives SlotNr 3.
                    var preSelectedSlotNr = remoteLeadframeEntry.TestAllLeadframes ? 0 : remoteLeadframeEntry.PreselectedSlotNr;
                    var useLeadframeEntry = new UseLeadframeEntry { SlotNr = preSelectedSlotNr };
                    var index = container.AutomationEntries.IndexOf(remoteLeadframeEntry);
                    container.AutomationEntries.Insert(index, setLeadframeEntry);
                    container.AutomationEntries.Insert(index + 1, useLeadframeEntry);
                    // After the two inserts the original entry sits at index + 2, so it is removed
                    // by reference rather than by index.
                    container.AutomationEntries.Remove(remoteLeadframeEntry);
                }
                else if (entry is LeadframeLoadMultipleEntry multipleLeadframeEntry)
                {
                    var setLeadframeEntry = new SetLeadframeEntry();
                    setLeadframeEntry.AutomationEntries.AddRange(multipleLeadframeEntry.AutomationEntries);

                    // No slot number is set here, so the UseLeadframeEntry keeps its default.
                    var useLeadframeEntry = new UseLeadframeEntry();
                    var index = container.AutomationEntries.IndexOf(multipleLeadframeEntry);
                    container.AutomationEntries.Insert(index, setLeadframeEntry);
                    container.AutomationEntries.Insert(index + 1, useLeadframeEntry);
                    container.AutomationEntries.Remove(multipleLeadframeEntry);
                }
                else if (entry is LeadframeLoadEntry leadframeEntry)
                {
                    var setLeadframeEntry = new SetLeadframeEntry();
                    var useLeadframeEntry = new UseLeadframeEntry { SlotNr = leadframeEntry.SlotNr };
                    var index = container.AutomationEntries.IndexOf(leadframeEntry);
                    if (index < 0)
                    {
                        // Already absorbed into an earlier set entry.
                        continue;
                    }
                    var setLeadframeEntryEntries = new System.Collections.Generic.List<AutomationEntry>();
                    // Collects the following siblings up to and including the first
                    // LeadframeUnloadEntry, or up to the end of the list if none follows.
                    for (var i = index + 1; i < container.AutomationEntries.Count; i++)
                    {
                        setLeadframeEntryEntries.Add(container.AutomationEntries[i]);
                        if (container.AutomationEntries[i] is LeadframeUnloadEntry)
                        {
                            break;
                        }
                    }
                    setLeadframeEntry.AutomationEntries.AddRange(setLeadframeEntryEntries);
                    // Removes the load entry together with everything collected; for [Load, A,
                    // Unload, B] this leaves [B], and the inserts then give [Set(A, Unload), Use,
                    // B].
                    container.AutomationEntries.RemoveRange(index, setLeadframeEntryEntries.Count + 1);
                    container.AutomationEntries.Insert(index, setLeadframeEntry);
                    container.AutomationEntries.Insert(index + 1, useLeadframeEntry);
                }
                else if (entry is AutomationEntryContainer subContainer)
                {
                    ConvertAnyLeadframeLoadEntryToSetUseLeadframeEntries(subContainer);
                }
            }
        }
    }
}
