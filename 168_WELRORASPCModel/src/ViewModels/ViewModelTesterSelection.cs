using System.Collections.ObjectModel;
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Lists the testers an item (form, field item) can be filtered for; the tester this program runs
    /// on is marked Current.
    /// </summary>
    public class ViewModelTesterSelection
    {
        public ObservableCollection<TesterSelection> TesterSelection { get; set; }

        public ViewModelTesterSelection(ISPCContainsFilteredForTester spcfilter)
        {
            ISPCDataProviderInterface spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();
            // On an early return TesterSelection stays null, which SaveTesterSelection treats as
            // nothing to save.
            if (spcfilter == null || spcdataproviderinterface == null) return;

            string currentSerialNr = SPCModel.GetTester()?.SerialNumber;
            TesterSelection = new ObservableCollection<TesterSelection>();
            var allTesters = spcdataproviderinterface.GetAllSPCTesters(spcfilter);
            if (allTesters != null)
            {
                foreach (ISPCTesterSettings tester in allTesters)
                {
                    TesterSelection.Add(new TesterSelection() { TesterSetting = tester, Enabled = !tester.Filtered, Current = tester.SerialNr == currentSerialNr });
                }
            }
        }

        public void SaveTesterSelection(ISPCContainsFilteredForTester spcfilter)
        {
            ISPCDataProviderInterface spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();
            if (spcdataproviderinterface == null || this.TesterSelection == null || this.TesterSelection.Count < 1) return;

            bool filtered = false;
            foreach (TesterSelection testerSelection in TesterSelection)
            {
                spcdataproviderinterface.SaveTesterSelection(spcfilter, testerSelection.TesterSetting, testerSelection.Enabled);
                // Filtered as soon as one tester is switched off.
                filtered = filtered || !testerSelection.Enabled;
            }
            spcfilter.FilteredForTester = filtered;
        }
    }
}
