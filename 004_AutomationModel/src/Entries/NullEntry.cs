/*
 * An automation step that asks the tester to null its sensor when executed; it has no position or
 * parameters.
 */
using System;
using WELRORA.SharedClasses;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace AutomationModel.Entries
{
    [Serializable]
    public class NullEntry : AutomationEntry
    {
        [XmlIgnore]
        public override string TypeName { get { return Resources.Null; } }

        [XmlIgnore]
        public override bool SupportEditAction => true;

        public NullEntry() { CommandType = (byte)ENAutomationCommandTypes.Null; }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            
            // The call runs synchronously, and the returned task is already complete.
            tester.NullSensor();
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return "Null sensor entry";
        }
    }
}
