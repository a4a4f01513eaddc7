/*
 * Named and described container step that marks a pattern of automation entries. Executing it only
 * captures the tester's current position as the container's start position and returns a completed
 * task; it runs no child entries itself.
 */
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace AutomationModel.Entries
{
    [Serializable]
    public class PatternEntry : AutomationContainerWithNameAndDescription
    {
        [XmlIgnore]
        public override string TypeName => Resources.Pattern;
        
        public PatternEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Pattern;
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            SetStartPosition(tester.GetPosition(true, true));

            return Task.CompletedTask; 
        }

        public override string ToString()
        {
            return "Pattern entry, Name: " + Name + ", Description: " + Description;
        }
    }
}
