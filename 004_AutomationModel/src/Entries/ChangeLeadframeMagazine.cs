/*
 * Makes the tester's leadframe loader change its magazine as an automation step.
 */
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// This entry will change the leadframe magazine.
    /// </summary>
    [System.Serializable]
    public class ChangeLeadframeMagazine : AutomationEntry
    {
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Change_Magazine; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public ChangeLeadframeMagazine()
        {
        }

        /// <summary>
        /// ChangeMagazine runs synchronously on the calling thread with CancellationToken.None, so
        /// it cannot be cancelled through this entry. The returned task is already complete.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            tester.LeadframeLoader.ChangeMagazine(CancellationToken.None);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            return "Change leadframe magazine entry, no parameters available";
        }
    }
}
