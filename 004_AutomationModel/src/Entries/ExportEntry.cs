/*
 * Exports test data of the current run of this automation through the run settings' BaseControl,
 * narrowed by Filter, FilterWithExactMatch and FilterDesignation. Nothing is exported when no
 * automation number can be bound or there is no run storage.
 */
using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The ExportEntry enables export of a single automation.
    /// </summary>
    [System.Serializable]
    public class ExportEntry : AutomationEntry
    {
        private string _filter;
        private bool _filterWithExactMatch;
        /// <summary>
        /// Backing field for FilterDesignation, which defaults to true.
        /// </summary>
        public bool _filterDesignation = true;
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Export_Automation; }
        }

        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        public bool FilterWithExactMatch
        {
            get
            {
                return _filterWithExactMatch;
            }
            set
            {
                if (_filterWithExactMatch != value)
                {
                    _filterWithExactMatch = value;
                    OnPropertyChanged("FilterWithExactMatch");
                }
            }
        }

        public bool FilterDesignation
        {
            get
            {
                return _filterDesignation;
            }
            set
            {
                if (_filterDesignation != value)
                {
                    _filterDesignation = value;
                    OnPropertyChanged("FilterDesignation");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the ExportEntry class
        /// </summary>
        public ExportEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Export;
        }

        /// <summary>
        /// Executes the Export action
        /// </summary>
        public override async Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var runsettings = GetActiveRunSettings();

            var automation = GetAutomation();
            // The pattern binds Nr only when an automation is found and its number matches int;
            // otherwise the entry does nothing.
            if (automation?.AutomationNr is int Nr)
            {
                if(automation.RunAutomationStorage != null)
                {
                    // Exports the data of the storage's current RunNr, so which run is exported
                    // depends on when in the run this entry executes.
                    await runsettings.BaseControl.ExportAutomationDataAsync(Nr, automation.RunAutomationStorage.RunNr, Filter, FilterWithExactMatch,FilterDesignation);
                }
            }
        }

        /// <summary>
        /// Returns the same fixed text whatever the filter settings are.
        /// </summary>
        public override string ToString()
        {
            return "Export tests with the entered filter in the test designation name or module name. An empty filter will export all test data";
        }
    }
}
