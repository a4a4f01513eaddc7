/*
 * Runs another stored automation as one step inside the automation that owns this entry.
 * ExecuteAsync loads the referenced automation from bytes fetched by SelectedAutomationId and
 * caches it in _selectedAutomation. It then gives that automation the owner's run settings, points
 * the owner's AutomationModelServices at it and copies its sample definitions from the data
 * service. LoadAutomation turns it into an indexed tree, which is then executed. A finally block
 * always points the services back at the owner, even when execution throws. Changing
 * SelectedAutomationId drops the cache, while PrepareLocations always reloads and replaces it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WELRORA.CameraService.UI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using AutomationModel.ViewModels;

namespace AutomationModel.Entries
{
    [System.Serializable]
    public class AutomationReferenceEntry: AutomationEntry, IShouldPrepareLocations
    {
        /// <summary>
        /// Cached referenced automation; null means ExecuteAsync must load it from bytes on its
        /// next call.
        /// </summary>
        private Automation _selectedAutomation = null;
        private int _selectedAutomationId = 0;
        /// <summary>
        /// Not serialized. The setter compares with Equals, which for Dictionary is reference
        /// equality, so assigning a new dictionary with the same content still raises the change
        /// notification.
        /// </summary>
        private Dictionary<int, string> _existingAutomations = new Dictionary<int, string>();

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Automation;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, string> ExistingAutomations
        {
            get
            {
                return _existingAutomations;
            }

            set
            {
                if (!_existingAutomations.Equals(value))
                {
                    _existingAutomations = value;
                    OnPropertyChanged("ExistingAutomations");
                }
            }
        }

        public int SelectedAutomationId
        {
            get
            {
                return _selectedAutomationId;
            }

            set
            {
                if (_selectedAutomationId != value)
                {
                    _selectedAutomationId = value;
                    // Dropping the cache makes the next ExecuteAsync load the newly selected
                    // automation instead of running the previous one.
                    _selectedAutomation = null;
                    OnPropertyChanged("SelectedAutomationId");
                }
            }
        }

        public AutomationReferenceEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Automation;
        }

        public async override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            Automation mainAutomation = GetAutomation();
            if (_selectedAutomation == null)
            {
                byte[] automationBytes = Automation.AutomationDataService.GetAutomationBytes(SelectedAutomationId);
                _selectedAutomation = Automation.GetAutomationFromByteArray(automationBytes, mainAutomation.GetTester());
            }

            // If the bytes cannot be turned into an automation, the entry ends silently without
            // running anything.
            if (_selectedAutomation == null)
            {
                return;
            }
            // The referenced automation shares the owner's run settings object and is numbered by
            // the selected id, so its results go into the owner's run.
            _selectedAutomation.ActiveRunSettings = mainAutomation.ActiveRunSettings;
            _selectedAutomation.IsRunFromOtherAutomation = true;
            _selectedAutomation.AutomationNr = SelectedAutomationId;

            try
            {
                // The shared services must be switched to the referenced automation before it
                // runs; the finally block below switches them back.
                mainAutomation.AutomationModelServices.SetAutomation(_selectedAutomation.AutomationName, _selectedAutomation.AutomationNr,
                    mainAutomation.GetTester());
                _selectedAutomation.SetAutomationModelServices(mainAutomation.AutomationModelServices);

                // If there is no service client, the sample definitions loaded from the bytes are
                // kept as they are.
                var automationServiceClient = ViewModelAutomationEntryCommands.Instance.AutomationDataService;
                if (automationServiceClient != null)
                {
                    // If the Processes have data, copy it to the run copy local automation.
                    int sampleDefinitionCount = automationServiceClient.CountSampleDefinitionsForAutomation(SelectedAutomationId);
                    // When the service reports N definitions, the list is replaced by N blank
                    // SampleDefinition objects and handed to the service with Choices. With a
                    // count of 0 the loaded list stays untouched.
                    if (sampleDefinitionCount > 0)
                    {
                        _selectedAutomation.SampleDefinitions.Clear();
                        for (int i = 0; i < sampleDefinitionCount; i++)
                        {
                            _selectedAutomation.SampleDefinitions.Add(new SampleDefinition());
                        }
                        automationServiceClient.SetSampleDefinitionsForAutomationNr(SelectedAutomationId,
                            _selectedAutomation.SampleDefinitions.ToList<ISampleDefinition>(),
                            _selectedAutomation.Choices);
                    }
                }

                await LoadAutomation(_selectedAutomation).ExecuteAsync(runFromOtherAutomation: true, useSafeZHeight: useSafeZHeight)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // Runs whether or not the referenced run threw, so later entries of the owner
                // again see the owner's name, number and tester in the services.
                mainAutomation.AutomationModelServices.SetAutomation(mainAutomation.AutomationName, mainAutomation.AutomationNr,
                    mainAutomation.GetTester());
                mainAutomation.SetAutomationModelServices(mainAutomation.AutomationModelServices);
            }
        }

        /// <summary>
        /// Returns null when the automation or its tester is missing. Otherwise it converts the
        /// tree into an indexed container and, for an IndexedAutomation root, resets progress to 0
        /// and reports the entry count. When storage, settings and number are all present, it also
        /// replaces RunNr with the verified run number.
        /// </summary>
        private IndexedAutomationEntryContainer LoadAutomation(Automation automation, string startIndex = null)
        {
            ITester tester = automation?.GetTester();
            if (automation != null && tester != null)
            {
                // The local copied automation is loaded into the indexedAutomation
                automation.AutomationTreeStructureToIndexedAutomationTreeStructure(out IndexedAutomationEntryContainer indexedAutomation);

                // Add run nr and other stuff necessary for this automation (prepareforrun stuff)
                if (indexedAutomation is IndexedAutomation indexedmainAutomation)
                {
                    indexedmainAutomation.AutomationStartIndex = startIndex;
                    indexedmainAutomation.CurrentProgressIndex = 0;
                    // The total from CountEntries becomes the progress maximum, and
                    // OnNumberOfEntriesDetermined passes the same count on.
                    indexedmainAutomation.MaxProgressIndex = indexedmainAutomation.CountEntries();
                    automation.OnNumberOfEntriesDetermined(indexedmainAutomation.MaxProgressIndex);
                }

                // Set up the RunNummer
                var runsettings = automation.ActiveRunSettings;
                var runstorage = automation.RunAutomationStorage;
                int? AutomationNr = automation.AutomationModelServices?.GetAutomationNr();
                if (runstorage != null && runsettings != null && AutomationNr.HasValue)
                {
                    runstorage.RunNr = runsettings.BaseControl.VerifyRunNumber(AutomationNr.Value, runstorage.RunNr);
                }

                return indexedAutomation;
            }

            return null;
        }

        /// <summary>
        /// Always reloads from bytes and overwrites the cache, so a following ExecuteAsync runs
        /// this freshly loaded instance.
        /// </summary>
        public List<Matrices.MatrixLocation> PrepareLocations(bool onlyMatrices = false)
        {
            Automation mainAutomation = GetAutomation();
            byte[] automationBytes = Automation.AutomationDataService.GetAutomationBytes(SelectedAutomationId);
            _selectedAutomation = Automation.GetAutomationFromByteArray(automationBytes, mainAutomation.GetTester());
            return _selectedAutomation.PrepareLocations(onlyMatrices);
        }
    }

}
