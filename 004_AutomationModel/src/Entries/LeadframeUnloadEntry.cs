/*
 * Unloads the current leadframe. When the tester is remotely controlled and online, it may keep
 * the leadframe or report its substrate map first. Offline, or when the run has no substrate map
 * link, the unload always happens. With a substrate map link, the unload happens only if the next
 * repeat needs it. Before that unload, the reporting data is cleared and then set to this slot's
 * map when the host must get a report. If the next repeat needs no unload, nothing is done and the
 * leadframe stays loaded.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeUnloadEntry : AutomationEntry
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Unload_leadframe; }
        }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public LeadframeUnloadEntry() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
        {
            CommandType = (byte)ENAutomationCommandTypes.UnloadLeadframe;
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error)
        {
            Utils45.LogFunctionCall(this);
            RunSettings runSettings = GetActiveRunSettings();
            ITester tester = GetTester();
            CancellationToken ct = runSettings.CancellationToken;
            // This is a direct cast, so a tester that does not implement
            // IRemotelyControllableBondTester throws InvalidCastException here.
            var remoteBondTester = (IRemotelyControllableBondTester)tester;
            if (remoteBondTester.OnlineRemote)
            {
                var substrateMapToAutomation = runSettings.SubstrateMapToAutomation;
                if (substrateMapToAutomation == null)
                {
                    // With no substrate map link, the leadframe is unloaded with no reporting.
                    tester.Loader.UnloadSubstrate(ct);
                }
                else if (substrateMapToAutomation.DoesNextRepeatNrRequireUnload() )
                {
                    // Reached only when the map says the next repeat needs an unload. Otherwise
                    // the leadframe stays on the stage.
                    ISubstrateMapData dataToReport = substrateMapToAutomation.SubstrateMapDataForSlotNr();
                    ISubstrateMapServiceUI substrateMapService = runSettings.SubstrateMapService;
                    // Clearing first means a map set during an earlier unload is never reported
                    // again. Data is set only when reporting is required and this slot has map
                    // data.
                    substrateMapService.SetSubstrateMapDataForReporting(null);
                    if (substrateMapToAutomation.SubstrateMapNeedsToBeReportedToHost() && dataToReport != null)
                    {
                        substrateMapService.SetSubstrateMapDataForReporting(dataToReport);
                    }

                    // The unload comes after the reporting data is set, so that data is in place
                    // when the substrate leaves.
                    tester.Loader.UnloadSubstrate(ct);
                }
            }
            else
            {
                tester.Loader.UnloadSubstrate(ct);
            }

            return Task.CompletedTask;
        }
        public override string ToString()
        {
            return "Leadframe unload entry, no parameters";
        }
    }
}
