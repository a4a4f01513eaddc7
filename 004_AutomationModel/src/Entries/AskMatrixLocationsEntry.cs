using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.CondorSigma;


namespace AutomationModel.Entries
{
    [Serializable]
    public class AskMatrixLocationsEntry : AutomationEntry
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Ask_matrix_locations; }
        }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return false; }
        }

        public AskMatrixLocationsEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.AskMatrixLocations;
        }

        /// <summary>
        /// Asks for locations of the matrix elements marked SelectDuringRun, then prepares every
        /// automation reference. The whole thing runs synchronously and returns a completed task.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            SetIndexedAutomationEntry(indexedentry);
            Automation automation = GetAutomation();
            List<MatrixElementEntry> matrixelements = automation.GetEntriesOfType<MatrixElementEntry>();
            // Reverse works on the list returned here, so the order inside the automation is not
            // changed.
            matrixelements.Reverse();   // All matrix elements are populated when in UI, or when the stacked automation entries are created. In such a case we need to start with lowest spot, and ask the user what matrix element to use for higher spots. So invert the order of the matrix element here;
            foreach (var matrixelement in matrixelements)
            {
                if(matrixelement.SelectDuringRun)
                {
                    matrixelement.PrepareLocations(onlyMatrices: true);
                }
            }

            List<AutomationReferenceEntry> automationreferences = automation.GetEntriesOfType<AutomationReferenceEntry>();
            foreach (var automationreference in automationreferences)
            {
                // References are prepared whether or not they are selected during the run.
                automationreference.PrepareLocations(onlyMatrices: true);
            }

            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return "Ask matrix locations entry";
        }
    }
}
