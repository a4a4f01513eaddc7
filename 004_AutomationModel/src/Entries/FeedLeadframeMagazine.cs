using System.Threading;
using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// This entry will load a magazine which has been delivered by some equipment and takes it in.
    /// </summary>
    [System.Serializable]
    public class FeedLeadframeMagazine : AutomationEntry
    {
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return "Feed magazine"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public FeedLeadframeMagazine()
        {
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            // Uses the generic carrier loader rather than the leadframe loader used by the change
            // step.
            tester.Loader.LoadCarrier(CancellationToken.None);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            return "Feed leadframe magazine entry";
        }
    }
}
