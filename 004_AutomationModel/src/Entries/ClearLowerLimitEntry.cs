using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Clears the lower limit of the tester.
    /// </summary>
    [System.Serializable]
    public class ClearLowerLimitEntry : AutomationEntry
    {
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Clear_lower_limit; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        /// <summary>
        /// Initializes a new instance of the ClearLowerLimit class
        /// </summary>
        public ClearLowerLimitEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.ClearLowerLimit;
        }

        /// <summary>
        /// Executes the ClearLowerLimit action
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Throws if no tester is available; the call completes before the step returns.
            ITester tester = GetTester();
            tester.ClearLowerLimit();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            return "Clear lower limit entry, no parameters required";
        }
    }
}
