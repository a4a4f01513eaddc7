/*
 * Starts a new sample from the entry's selected sample definition, at the location the definition
 * reports, using the active run settings. The work runs inside the automation's wrapper for
 * waiting on operator confirmation. Nothing happens when there is no automation.
 */
using System;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using AutomationModel.Entries;
using AutomationModel.Services;
using System.Threading.Tasks;

namespace AutomationModel.Entries
{
    [Serializable]
    public class NewSampleEntry : AutomationEntryWithSampleDefinition
    {
        [XmlIgnore]
        public override string TypeName { get { return Resources.New_sample; } }
        
        public NewSampleEntry() { CommandType = (byte)ENAutomationCommandTypes.NewSample; }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings runSettings = GetActiveRunSettings();
            SampleDefinition sampleDefinition = GetSampleDefinition(); 
            Automation automation = GetAutomation();
            if (automation == null) return Task.CompletedTask;

            automation.WrapAroundWaitingOnOperatorConfirmation(() =>
                {
                    // GetLocation may return null, in which case both location parts passed to
                    // NewSample are null.
                    var pair = sampleDefinition.GetLocation();

                    AutomationServices.NewSample(sampleDefinition, runSettings, pair?.Item1, pair?.Item2);
                });

            return Task.CompletedTask;
        }

        public override string ToString()
        {
            // DefinitionNr indexes the list from GetChoices; a null DefinitionNr prints nothing
            // after the label.
            return "New sample entry, Definition name: " + (DefinitionNr == null ? null : GetChoices()[(int)DefinitionNr]);
        }
    }
}
