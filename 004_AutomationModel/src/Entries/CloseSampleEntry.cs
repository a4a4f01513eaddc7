using System.Threading.Tasks;
using AutomationModel.Helpers;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The CloseSampleEntry performs a request to the automation services, to close the sample.
    /// </summary>
    [System.Serializable]
    public class CloseSampleEntry : AutomationEntryWithSampleDefinition
    {
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Close_sample; }
        }

        /// <summary>
        /// Initializes a new instance of the CloseSampleEntry class
        /// </summary>
        public CloseSampleEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.CloseSample;
        }

        /// <summary>
        /// Executes the CloseSample action
        /// </summary>
        public override async Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Samples inside a matrix are closed without an unload; every other parent closes with
            // an unload.
            bool isUnload = true;
            if (Parent is MatrixEntry)
            {
                isUnload = false;
            }
            var runsettings = GetActiveRunSettings();
            var tester = GetTester();
            int? Nr = GetAutomation()?.AutomationNr;
            SampleDefinition sampledef = GetSampleDefinition();
            // With no sample definition this step does nothing, and tool counters are not stored
            // either.
            if (sampledef == null)
            {
                return;
            }

            // For an online remote tester under a leadframe entry, the sample is closed only when
            // no substrate map exists or the next repeat needs an unload.
            if (tester.OnlineRemote && Parent is SetLeadframeEntry)
            {
                var substrateMap = runsettings.SubstrateMapToAutomation;
                if (substrateMap == null || substrateMap.DoesNextRepeatNrRequireUnload())
                {
                    // Prevent possible issues with online remote where there are no buildup indexes
                    // in loader builddown.
                    await AutomationServices.CloseSampleAsync(
                    sampledef, runsettings, tester, Nr, isUnload).ConfigureAwait(false);
                }
            }
            else
            {
                await AutomationServices.CloseSampleAsync(
                    sampledef, runsettings, tester, Nr, isUnload).ConfigureAwait(false);
            }

            // Runs after either close path, including when the online remote branch skipped the
            // close.
            ToolCounterHelpers.StoreToolCountersIfUsed(tester, this.GetAutomation(), runsettings);
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            var choices = GetChoices();
            // Falls back to the raw number when there is no definition or the choices have no name
            // for it.
            if (DefinitionNr != null &&
                choices.TryGetValue((int)DefinitionNr, out string name))
            {
                return "Close sample entry, Definition name: " + name;
            }
            else
            {
                return $"Close sample entry, Definition Nr {DefinitionNr}";
            }
        }
    }
}
