/*
 * Automation step that resets the parameters of its sample definition's method. If there is no
 * sample definition, or it has no method, execution does nothing; either way the returned task is
 * already completed.
 */
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace AutomationModel.Entries
{
    [Serializable]
    public class ResetMethodEntry : AutomationEntryWithSampleDefinition
    {
        [XmlIgnore]
        public override string TypeName => Resources.Reset_method;

		[XmlIgnore]
		public override bool SupportEditAction => true;

        public ResetMethodEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.ResetMethod;
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            GetSampleDefinition()?.Method?.ResetParameters();
            return Task.CompletedTask;
        }

		public override string ToString()
		{
			return "Reset method entry";
		}
    }
}
