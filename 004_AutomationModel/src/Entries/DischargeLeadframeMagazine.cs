using System.Threading;
using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// This entry will unload a magazine to some equipment putting it out.
    /// </summary>
    [System.Serializable]
    public class DischargeLeadframeMagazine : AutomationEntry
    {
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return "Discharge magazine"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public DischargeLeadframeMagazine()
        {
        }

        /// <summary>
        /// Runs synchronously and cannot be cancelled.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            tester.Loader.UnloadCarrier(CancellationToken.None);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            return "Discharge leadframe magazine entry";
        }
    }
}
