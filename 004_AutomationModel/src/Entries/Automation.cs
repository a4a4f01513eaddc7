/*
 * Represents one automation: the root container of automation entries that is saved as XML bytes,
 * loaded back, connected to run-time services, checked and executed. GetAutomationFromByteArray
 * deserializes through one cached XmlSerializer and then reattaches the tester, parents, container
 * lists, known names and run storage. SetAutomationModelServices copies machine parameters and
 * automation settings into ActiveRunSettings and rebuilds the sample definitions, so the tester
 * must already be set. ExecuteAsync raises the run counter in RunAutomationStorage and, for a
 * top-level run, resets sample state and runs reference, cycle and camera checks before preparing
 * locations. Members marked XmlIgnore are not written to the saved bytes and exist only at run
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Threading.Tasks;

using WELRORA.CondorSigma;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.AutomationDataService.ServiceUI;

using AutomationModel.Helpers;
using AutomationModel.Services;
using AutomationModel.ViewModels;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The Serializable attribute matters beyond the class itself: GetSerializer scans this
    /// assembly for exported types that carry it and registers them as known types, so a new entry
    /// class also needs it to be saved.
    /// </summary>
    [Serializable]
    public class Automation : AutomationEntryContainer, IAmContainerReference
    {
        
        #region Properties

        /// <summary>
        /// Run-time state shared with the entries through GetActiveRunSettings; it is created in
        /// the constructor, filled by SetAutomationModelServices and SetTester, and disposed and
        /// set to null in Dispose.
        /// </summary>
        [XmlIgnore]
        public RunSettings ActiveRunSettings { get; set; }

        /// <summary>
        /// When set, this value takes priority over the number that AutomationModelServices reports
        /// in GetAutomationData.
        /// </summary>
        [XmlIgnore]
        public int? AutomationNr { get; set; }

        [XmlIgnore]
        public string AutomationName { get; set; }

        /// <summary>
        /// Unlike its neighbours this flag has no XmlIgnore and is saved; when true, ExecuteAsync
        /// skips the reset, sanity checks and location preparation.
        /// </summary>
        public bool IsRunFromOtherAutomation { get; set; }

        [XmlIgnore]
        public bool OperatorActionRequiredToResume
        {
            // Like the other flags below, the setter raises PropertyChanged only when the value
            // really changes, so assigning the same value again notifies no one.
            get => _operatorActionRequiredToResume;
            set
            {
                if (_operatorActionRequiredToResume != value)
                {
                    _operatorActionRequiredToResume = value;
                    OnPropertyChanged(nameof(OperatorActionRequiredToResume));
                }
            }
        }

        [XmlIgnore]
        public bool WaitingOnOperatorConfirmation
        {
            get => _waitingOnOperatorConfirmation;
            set
            {
                if (_waitingOnOperatorConfirmation != value)
                {
                    _waitingOnOperatorConfirmation = value;
                    OnPropertyChanged(nameof(WaitingOnOperatorConfirmation));
                }
            }
        }

        [XmlIgnore]
        public bool ShouldPause
        {
            get => _shouldPause;
            set
            {
                if (_shouldPause != value)
                {
                    _shouldPause = value;
                    OnPropertyChanged(nameof(ShouldPause));
                    // Clearing a pause request also clears OperatorActionRequiredToResume, so a
                    // resumed run does not keep asking for operator action; setting ShouldPause to
                    // true leaves that flag alone.
                    if (!_shouldPause)
                    {
                        OperatorActionRequiredToResume = false;
                    }
                }
            }
        }

        [XmlIgnore]
        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                if (_isPaused != value)
                {
                    _isPaused = value;
                    OnPropertyChanged(nameof(IsPaused));
                }
            }
        }

        /// <summary>
        /// Set only through SetAutomationModelServices; until then it is null, SaveAutomation does
        /// nothing and UpdateSampleDefinitions cannot be called.
        /// </summary>
        [XmlIgnore]
        public IAutomationModelServices AutomationModelServices { get; private set; }

        /// <summary>
        /// Passes the bincode priorities and the tested and skipped bincodes to the substrate map
        /// service, but only when the tester has a RemoteService whose RemoteHost implements
        /// IRemoteHostWithStripMap; every other case returns without changes.
        /// </summary>
        private void SetBincodeDefinitions(ISubstrateMapServiceUI substrateMapServiceUi)
        {
            var tester = GetTester();
            if (tester?.RemoteService == null)
            {
                // AutomationModelWindows does not have Serial service so no bincode definitions can be obtained
                return;
            }
            if (tester.RemoteService.RemoteHost != null)
            {
                if (tester.RemoteService.RemoteHost is IRemoteHostWithStripMap stripmapFromRemote)
                {
                    substrateMapServiceUi.InitializeBincodes(stripmapFromRemote.GetBincodePriorities(), stripmapFromRemote.GetTestedBincode(), stripmapFromRemote.GetSkippedBincode());
                }
            }
        }

        public void SetAutomationModelServices(IAutomationModelServices automationModelServices)
        {
            // Assigned first because UpdateSampleDefinitions, called further down, reads
            // AutomationModelServices.
            AutomationModelServices = automationModelServices;
            
            var machineParameters = automationModelServices.GetMachineParameters();
            // Without machine parameters the measurement info, evaluator, user and picture path in
            // ActiveRunSettings keep their previous values.
            if (machineParameters != null)
            {
                ActiveRunSettings.AdditionalInfoAdditionalInfoForMeasurement = machineParameters.AdditionalInfoForMeasurement;
                ActiveRunSettings.Evaluator = machineParameters.Evaluator;
                ActiveRunSettings.CurrentUser = machineParameters.CurrentUser;
                ActiveRunSettings.PicturePath = machineParameters.PictureDir;
            }
            ActiveRunSettings.RemoteHostParameters = automationModelServices.RemoteHostParameters;

            // SafeZHeight, LowSpeed, MaxSpeed and MeasurementPictureExtension are passed as out
            // arguments, which the language allows only for fields, so these members of
            // RunSettings are written directly by the service; GetTester() means SetTester must
            // have run before this.
            automationModelServices.GetAutomationSettings(GetTester(), out var isContinuous, out ActiveRunSettings.SafeZHeight,
                out var automationName, out ActiveRunSettings.LowSpeed, out ActiveRunSettings.MaxSpeed, out ActiveRunSettings.MeasurementPictureExtension);
            AutomationName = automationName;

            ActiveRunSettings.SubstrateMapService = automationModelServices.GetSubstrateMapService() as ISubstrateMapServiceUI;
            // Runs after the substrate map service is assigned; if the service is not an
            // ISubstrateMapServiceUI the as cast yields null and that null is passed on.
            SetBincodeDefinitions(ActiveRunSettings.SubstrateMapService);
            ActiveRunSettings.ImageProcessingService = automationModelServices.GetImageProcessingService() as IImageProcessingServiceUI;
            ActiveRunSettings.IsContinuous = isContinuous;
            ActiveRunSettings.BaseControl = automationModelServices.GetBaseControl();
            
            UpdateSampleDefinitions();
            // A loaded automation may have no shape models; an empty dictionary is created so
            // ActiveRunSettings always gets an instance, and both then refer to the same
            // dictionary object.
            if (ShapeModelDictionary == null)
            {
                ShapeModelDictionary = new SerializableDictionary<string, byte[]>();
            }
            ActiveRunSettings.ShapeModelDictionary = ShapeModelDictionary;
        }

        public bool TestJoystickButtonCreatesTestEntry
        {
            get => _testJoystickButtonCreatesTestEntry;
            set
            {
                if (_testJoystickButtonCreatesTestEntry != value)
                {
                    _testJoystickButtonCreatesTestEntry = value;
                    OnPropertyChanged(nameof(TestJoystickButtonCreatesTestEntry));
                }
            }
        }

        public bool TestJoystickButtonCreatesTestAtPositionEntry
        {
            get => _testJoystickButtonCreatesTestAtPositionEntry;
            set
            {
                if (_testJoystickButtonCreatesTestAtPositionEntry != value)
                {
                    _testJoystickButtonCreatesTestAtPositionEntry = value;
                    OnPropertyChanged(nameof(TestJoystickButtonCreatesTestAtPositionEntry));
                }
            }
        }

        public bool TestJoystickButtonCreatesTestImageProcessingEntry
        {
            get => _testJoystickButtonCreatesTestImageProcessingEntry;
            set
            {
                if (_testJoystickButtonCreatesTestImageProcessingEntry != value)
                {
                    _testJoystickButtonCreatesTestImageProcessingEntry = value;
                    OnPropertyChanged(nameof(TestJoystickButtonCreatesTestImageProcessingEntry));
                }
            }
        }

        public bool UseTableMapping
        {
            get => _useTableMapping;
            set
            {
                if (_useTableMapping != value)
                {
                    _useTableMapping = value;
                    OnPropertyChanged(nameof(UseTableMapping));
                }
            }
        }

        public bool UseConcentricityCorrection
        {
            get => _useConcentricityCorrection;
            set
            {
                if (_useConcentricityCorrection != value)
                {
                    _useConcentricityCorrection = value;
                    OnPropertyChanged(nameof(UseConcentricityCorrection));
                }
            }
        }

        public bool TesterSpecificDefaultsSet
        {
            get => _testerSpecificDefaultsSet;
            set
            {
                if (_testerSpecificDefaultsSet != value)
                {
                    _testerSpecificDefaultsSet = value;
                    OnPropertyChanged(nameof(TesterSpecificDefaultsSet));
                }
            }
        }

        public bool EnableMeasurementPlaceHolder
        {
            get => _enableMeasurementPlaceHolder;
            set
            {
                if (_enableMeasurementPlaceHolder != value)
                {
                    _enableMeasurementPlaceHolder = value;
                    OnPropertyChanged(nameof(EnableMeasurementPlaceHolder));
                }
            }
        }

        public bool VerifyAllCameras
        {
            get => _verifyAllCameras;
            set
            {
                if (_verifyAllCameras != value)
                {
                    _verifyAllCameras = value;
                    OnPropertyChanged(nameof(VerifyAllCameras));
                }
            }
        }

        /// <summary>
        /// A null assignment is ignored, so the storage can never become null through this setter,
        /// for example when deserialized XML lacks the element.
        /// </summary>
        public RunStorage RunAutomationStorage
        {
            get => _runAutomationStorage;
            set
            {
                if (value != null)
                {
                    _runAutomationStorage = value;
                    OnPropertyChanged(nameof(RunAutomationStorage));
                }
            }
        }

        /// <summary>
        /// No change notification here, unlike the other properties; the dictionary is saved with
        /// the automation and handed to ActiveRunSettings by SetAutomationModelServices.
        /// </summary>
        public SerializableDictionary<string, byte[]> ShapeModelDictionary
        {
            get => _shapeModelDictionary;
            set
            {
                _shapeModelDictionary = value;
            }
        }

        public bool AutoSaveAutomation
        {
            get => _autoSaveAutomation;
            set
            {
                if (_autoSaveAutomation != value)
                {
                    _autoSaveAutomation = value;
                    OnPropertyChanged(nameof(AutoSaveAutomation));
                }
            }
        }

        /// <summary>
        /// Defaults to 300 through the backing field initializer.
        /// </summary>
        public double AutomationSaveInterval
        {
            get => _automationSaveInterval;
            set
            {
                if(_automationSaveInterval != value)
                {
                    _automationSaveInterval = value;
                    OnPropertyChanged(nameof(AutomationSaveInterval));
                }
            }
        }

        #endregion

        /// <summary>
        /// One shared preparer for all automations, created once when the class is first used.
        /// </summary>
        public static IPrepareByteArrayForImportExport ImportExportPreparer { get; } = new AutomationImportExportPreparer();

        /// <summary>
        /// OnEntryExecuted raises this with the executed entry as sender, not the automation.
        /// </summary>
        public event EventHandler EntryExecuted;

        public event EventHandler<int> NumberOfEntriesDetermined;
        
        public event EventHandler AutomationChanged;
        /// <summary>
        /// Names of patterns, fiducials and matrices already in use; BuildKnownNamesList rebuilds
        /// it after loading and the name methods below keep it current.
        /// </summary>
        private List<string> _knownNameStore = new List<string>();

        [XmlIgnore]
        public Dictionary<int, string> Choices = new Dictionary<int, string>();

        [XmlIgnore]
        public List<SampleDefinition> SampleDefinitions = new List<SampleDefinition>();
        private bool _operatorActionRequiredToResume;
        private bool _waitingOnOperatorConfirmation;
        private bool _shouldPause;
        private bool _isPaused;
        private bool _testJoystickButtonCreatesTestEntry;
        private bool _testJoystickButtonCreatesTestImageProcessingEntry;
        private bool _useTableMapping;
        private bool _useConcentricityCorrection;
        private bool _testerSpecificDefaultsSet;
        private bool _testJoystickButtonCreatesTestAtPositionEntry = true;
        private bool _enableMeasurementPlaceHolder;
        private bool _verifyAllCameras;
        /// <summary>
        /// Each new automation starts with its own empty storage; deserialization may replace it
        /// through the property setter.
        /// </summary>
        private RunStorage _runAutomationStorage = new RunStorage();
        private SerializableDictionary<string, byte[]> _shapeModelDictionary;
        /// <summary>
        /// Built lazily by GetSerializer and then shared by every Automation instance.
        /// </summary>
        private static XmlSerializer _xmlSerializer;
        private bool _autoSaveAutomation;
        private double _automationSaveInterval = 300;

        /// <summary>
        /// Static and not set in this class; HasIndirectReferenceTo and HasCycle read referenced
        /// automations from it, so it must be assigned before cycle checks run.
        /// </summary>
        public static IAutomationDataServiceUI AutomationDataService;
        /// <summary>
        /// A public field, so XmlSerializer saves it; CheckForAutomationCycles uses this number
        /// rather than AutomationNr.
        /// </summary>
        public int AutomationNumber;

        #region Constructors

        public Automation()
        {
            // Links the run settings to the storage created by the field initializer;
            // XmlSerializer calls this constructor and then sets properties, which is why
            // GetAutomationFromByteArray links the storage a second time.
            ActiveRunSettings = new RunSettings
            {
                RunAutomationStorage = RunAutomationStorage
            };
        }

        #endregion Constructors

        #region Methods exposed by Interface

        /// <summary>
        /// These interface members describe the automation as a plain root container: it returns
        /// itself, is no fiducial, allows adding, and has no repeat number to reset or set.
        /// </summary>
        public AutomationEntryContainer GetContainer()
        {
            return this;
        }

        public bool IsFiducial()
        {
            return false;
        }

        public bool SupportsAdd()
        {
            return true;
        }

        public void ResetRepeatNr()
        {
        }

        public string SetCurrentRepeatNr(int repeatNr)
        {
            return null;
        }

        #endregion

        //Default: Any exception is not allowed to be swallowed: (Not a hosted automation)
        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException exception)
        {
            return false;
        }

        public static Automation GetAutomationFromByteArray(byte[] MACR_Automation, ITester tester)
        {
            // Rejects empty input with a RunAutomationException that carries AutomationFileIsEmpty
            // before any deserialization is attempted.
            if (Utils.IsNullOrEmpty(MACR_Automation))
                throw new RunAutomationException("Automation file is empty", AutomationApplicationErrors.AutomationFileIsEmpty);            
            var localSerializer = GetSerializer();

            using (var MemS = new MemoryStream(MACR_Automation))
            {
                var automation = localSerializer.Deserialize(MemS) as Automation;
            
                // The order of these steps is kept: legacy entries are converted first, then the
                // tester is attached, parents and container lists are set up, and known names are
                // collected from the final entry tree.
                automation.ConvertLegacyEntries();
                automation.SetTester(tester);
                automation.UpdateParents();
                automation.LoadContainerLists();
                automation.BuildKnownNamesList();
                // Deserialization can replace RunAutomationStorage after the constructor linked
                // the old one, so the run settings are pointed at the loaded storage here.
                automation.ActiveRunSettings.RunAutomationStorage = automation.RunAutomationStorage;
                return automation;
            }
        }

        /// <summary>
        /// Sets WaitingOnOperatorConfirmation for the duration of the action and restores the
        /// earlier value even when the action throws. Nested calls work: outer false→true, inner
        /// saves true, inner restores true, outer restores false. A null action changes nothing.
        /// </summary>
        internal void WrapAroundWaitingOnOperatorConfirmation(Action action)
        {
            if (action == null)
                return;

            var waitingOnConfirmationWas = WaitingOnOperatorConfirmation;
            WaitingOnOperatorConfirmation = true;

            try
            {
                action();
            }
            finally
            {
                WaitingOnOperatorConfirmation = waitingOnConfirmationWas;
            }
        }

        /// <summary>
        /// Same save-and-restore as the synchronous version; because of ConfigureAwait(false) the
        /// finally block may run on a thread-pool thread, so the PropertyChanged raised on restore
        /// may arrive off the calling thread.
        /// </summary>
        internal async Task WrapAroundWaitingOnOperatorConfirmationAsync(Func<Task> action)
        {
            if (action == null)
                return;

            var waitingOnConfirmationWas = WaitingOnOperatorConfirmation;
            WaitingOnOperatorConfirmation = true;

            try
            {
                await action().ConfigureAwait(false);
            }
            finally
            {
                WaitingOnOperatorConfirmation = waitingOnConfirmationWas;
            }
        }

        //Entry executed
        public override void OnEntryExecutionFinished(AutomationEntry entry)
        {
            OnEntryExecuted(entry);
        }

        public override void SaveAutomation()
        {
            var automationstorage = GetByteArray();
            SaveAutomation(automationstorage);
        }

        internal void SaveAutomation(byte[] automationstorage)
        {
            try
            {
                // With no services set nothing is saved; exceptions from the service go to
                // Utils.HandleException and are not passed to the caller.
                AutomationModelServices?.SaveAutomation(automationstorage);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Serializes the whole automation with the shared serializer and returns the bytes; a
        /// serialization failure is reported through Utils.HandleException and then rethrown, so
        /// callers still see it.
        /// </summary>
        public byte[] GetByteArray()
        {
            var sw = new Stopwatch();
            sw.Start();
            var localSerializer = GetSerializer();
            using (var memStream = new MemoryStream())
            {
                try
                {
                    localSerializer.Serialize(memStream, this);
                }
                catch (Exception ae)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(ae);
                    throw;
                }
                var stuff = memStream.ToArray();

                // Logs the size of the produced array with a local timestamp.
                Trace.WriteLine($"Creating array {stuff.Length} [bytes] at: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");

                return stuff;
            }
        }

        /// <summary>
        /// Writes the bytes as an .xml file in an Automations folder under the temp directory; an
        /// empty or null name writes nothing.
        /// </summary>
        private static void SaveXmlToFile(byte[] bytestring, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return;

            // construct file pathname            
            fileName = Utils.mkValidFileName(Path.ChangeExtension(fileName, ".xml"));
            var directory = Path.Combine(Utils.GetTempDirectory(), "Automations");
            // CreateDirectory does nothing when the folder already exists, so repeated saves need
            // no check.
            Directory.CreateDirectory(directory);
            var pathname = Path.Combine(directory, fileName);

            Trace.WriteLine("Saving automation to '" + pathname + "'");
            // save automation
            try
            {
                File.WriteAllBytes(pathname, bytestring);
                Trace.WriteLine("Automation saved to '" + pathname + "'");
            }
            catch (UnauthorizedAccessException unae)
            {
                Utils.HandleException(unae);
            }
        }

        /// <summary>
        /// Builds the serializer once: every exported, Serializable type of this assembly plus the
        /// listed extra types become known types, so entries stored through base-type members can
        /// be written and read back as their real classes.
        /// </summary>
        public static XmlSerializer GetSerializer()
        {
            if (_xmlSerializer == null)
            {
                var xmlTypes =
                    Assembly.GetAssembly(typeof(Automation))
                        .GetExportedTypes()
                        // filter out only serializable types
                        .Where(t => (t.Attributes & TypeAttributes.Serializable).Equals(TypeAttributes.Serializable))
                        .ToList();

                var additionalTypes = new List<Type>
                                          {
                                              // add condor sigma derivated classes here
                                              typeof(GradingRunSettings),
                                              // add AutomationModel derivated classes here
                                              typeof(UseFiducialEntry),
                                              typeof(Fiducial),
                                              typeof(PatternEntry),
                                              typeof(RepeatPatternEntry),
                                              typeof(MatrixEntry),
                                              typeof(MatrixElementEntry),
                                              typeof(PatternReference),
                                              typeof(SetFiducialEntry),
                                              typeof(RunStorage),
                                              typeof(AutoHookParameters)
                                          };

                foreach (var additionalType in additionalTypes)
                {
                    xmlTypes.Add(additionalType);
                }

                // The known-type list is fixed when the serializer is first built; types added
                // later are not picked up by the cached instance.
                _xmlSerializer = new XmlSerializer(typeof(Automation), xmlTypes.ToArray());
            }
            return _xmlSerializer;
        }
        
        /// <summary>
        /// Builds an indexed mirror of the entry tree: each item records its position within its
        /// parent's entries and its nesting depth. Example: root entries [A, C] where C holds B
        /// give A (0,0), C (1,0) and B (0,1).
        /// </summary>
        private static void RecurseContainers(IAmContainerReference automation, int level, IndexedAutomationEntryContainer input, out IndexedAutomationEntryContainer output)
        {
            // output is the same object as input, so items added to input.ContainerItems or
            // output.ContainerItems land in the same list.
            output = input;
            if (automation != null)
            {
                var entries = automation.AutomationEntries;
                if (entries != null)
                {
                    var indx = 0;
                    foreach (var iaEntry in entries)
                    {
                        if (iaEntry is IAmContainerReference container)
                        {
                            var indexedContainer = new IndexedAutomationEntryContainer(indx, level, container)
                            {
                                Parent = input
                            };
                            // The child container is filled completely, one level deeper, before
                            // it is added to its parent's list.
                            RecurseContainers(container, level + 1, indexedContainer, out indexedContainer);
                            output.ContainerItems.Add(indexedContainer);
                        }
                        else
                        {
                            var indexedEntry = new IndexedAutomationEntry(indx, level, iaEntry)
                            {
                                Parent = input
                            };
                            input.ContainerItems.Add(indexedEntry);
                        }
                        // The index counts every entry, container or not, so it matches the
                        // entry's position in AutomationEntries.
                        indx++;
                    }
                }
            }
        }

        public void AutomationTreeStructureToIndexedAutomationTreeStructure(out IndexedAutomationEntryContainer indexedautomation)
        {
            // The root is an IndexedAutomation that is registered with the view-model command
            // singleton before the calculation helpers process the tree.
            RecurseContainers(this, 0, new IndexedAutomation(this), out indexedautomation);
            ViewModelAutomationCommands.Instance.SetIndexedAutomation(indexedautomation as IndexedAutomation);
            CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(indexedautomation);
        }

        public override void ChildHasChanged()
        {
            // Listeners are notified first; then every submatrix element is flagged as deepest
            // when its matrix has no submatrix elements. An element whose Matrix is null gets
            // false, because null compared with 0 is false.
            AutomationChanged?.Invoke(this, EventArgs.Empty);
            foreach (var matrixElementEntry in GetSubmatrixElements())
            {
                matrixElementEntry.IsDeepestNestedMatrix = matrixElementEntry.Matrix?.GetSubmatrixElements()?.Count == 0;
            }
        }

        public override Dictionary<int, string> GetChoices()
        {
            return Choices;
        }

        public override ITester GetTester()
        {
            return ActiveRunSettings?.Tester;
        }

        public override void GetAutomationData(out int automationNr, out string automationName)
        {
            // Outputs start as 0 and null; an explicit AutomationNr wins and leaves the name null,
            // otherwise both come from the services when they are set.
            automationNr = 0;
            automationName = null;
            if (AutomationNr != null)
            {
                automationNr = (int)AutomationNr;
                return;
            }
            if (AutomationModelServices != null)
            {
                var validAutomationNr = AutomationModelServices.GetAutomationNr();
                if (validAutomationNr != null)
                {
                    automationNr = (int) validAutomationNr;
                }
                automationName = AutomationModelServices.GetAutomationName();
            }
        }

        public override async Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = false, bool error = false)
        {
            // The run counter is raised before anything else, so checks that throw later leave it
            // raised unless CorrectRunNumber is called.
            UpdateRunNumber();
            if (useSafeZHeight)
            {
                TesterServices.GotoSafeZHeight(ActiveRunSettings.Tester, ActiveRunSettings, this.EasyAutomation);
            }
            // Automations started from another automation skip this block; only a top-level run
            // resets samples and matrix locations and checks before PrepareLocations, so invalid
            // references, cycles or camera failures throw before any location is prepared.
            if (!IsRunFromOtherAutomation)
            {
                ResetSampleDefinitions();
                ResetMatrixLocations();
                await PerformSanityChecksAsync().ConfigureAwait(false);
                PrepareLocations(true);
            }
        }

        private void CheckForAutomationCycles()
        {
            // Throws EndlessLoopInAutomation when HasCycle reports a loop for AutomationNumber.
            if (HasCycle(AutomationNumber))
            {
                throw new RunAutomationException($"Automation '{AutomationName}' contains a cycle of referenced automations, leading to an endless loop.", AutomationApplicationErrors.EndlessLoopInAutomation);
            }
        }

        private async Task PerformSanityChecksAsync()
        {
            // Order: reference placement first, then cycles, which load referenced automations
            // from AutomationDataService, then the camera test, which needs the hardware.
            CheckForInvalidAutomationReferences();
            CheckForAutomationCycles();
            await VerifyAllAvailableCamerasAsync()
                .ConfigureAwait(false);
        }

        private void CheckForInvalidAutomationReferences()
        {
            // Every AutomationReferenceEntry must sit directly under this automation; one nested
            // in any other container stops the run with InvalidAutomationReferencePlacement.
            var automationReferenceEntries = GetEntriesOfType<AutomationReferenceEntry>();

            foreach (var automationReferenceEntry in automationReferenceEntries)
            {
                if (!ReferenceEquals(automationReferenceEntry.GetParent(), this))
                {
                    throw new RunAutomationException($"Automation reference '{automationReferenceEntry.ExistingAutomations[automationReferenceEntry.SelectedAutomationId]}' is not in the root of the automation.", AutomationApplicationErrors.InvalidAutomationReferencePlacement);
                }
            }
        }

        internal override RunSettings GetActiveRunSettings()
        {
            return ActiveRunSettings;
        }

        internal override RunStorage GetRunStorage()
        {
            return RunAutomationStorage;
        }

        internal override void SetRunAutomationMessage(string message)
        {
            if (ActiveRunSettings != null)
            {
                ActiveRunSettings.RunAutomationMessage = message;
            }
        }

        internal override void SetLogAutomationMessage(string message)
        {
            if (ActiveRunSettings != null)
            {
                ActiveRunSettings.LogAutomationMessage = message;
            }
        }

        internal override SampleDefinition GetSampleDefinition(int? definitionNr)
        {
            // A null definitionNr matches nothing and gives null; otherwise the first definition
            // with that number is returned, or null if none has it.
            return SampleDefinitions.FirstOrDefault(s => definitionNr.HasValue && s.DefinitionNr == definitionNr.Value);
        }

        internal override void SetUserActionRequiredMessage(string message)
        {
            if (ActiveRunSettings != null)
            {
                ActiveRunSettings.UserActionRequiredMessage = message;
            }
        }

        /// <summary>
        /// In the automation editor the stage is moved only when enforce is true; otherwise it
        /// moves when the tester is not at its tool position or its position is undefined, passing
        /// a step that goes to safe Z height.
        /// </summary>
        internal override void ToToolStagePosition(bool enforce = false)
        {
            var tester = GetTester();
            var runsettings = GetActiveRunSettings();
            if (enforce || runsettings.EditMode != JoystickEditMode.AutomationEditor)
            {
                if (!tester.IsAtToolPosition || tester.CurrentStagePosition == StagePosition.Undefined)
                {
                    tester.SetStagePositionRestoreOnError(
                        StagePosition.ToolOrInspectionReference,
                        () =>
                            {
                                TesterServices.GotoSafeZHeight(tester, runsettings);
                            }
                    );
                }
            }
            // Both windows are cleaned up on every call, whether or not the stage was moved.
            runsettings.CleanupFiducialMonitorWindow();
            runsettings.CleanupImageProcessWindow();
        }

        /// <summary>
        /// Counts up from 1 while the candidate is already a known name; with "Pattern 1" and
        /// "Pattern 2" known, prefix "Pattern" gives "Pattern 3". The name is not added to the
        /// store here.
        /// </summary>
        internal override string GetNextAvailableName(string prefix)
        {
            var indx = 1;
            while (_knownNameStore.Contains(prefix + " " + indx) || indx > 1000)
                indx++;
            return prefix + " " + indx;
        }

        internal override IEnumerable<string> GetUnavailableNames()
        {
            return _knownNameStore;
        }

        internal override void RemoveNameFromKnownNames(string name)
        {
            // Removes every copy of the name, though AddNameToKnownNames and BuildKnownNamesList
            // keep at most one.
            _knownNameStore.RemoveAll(n => { return n == name; });
        }

        internal override void AddNameToKnownNames(string name)
        {
            if (!_knownNameStore.Contains(name))
                _knownNameStore.Add(name);
        }

        /// <summary>
        /// Skip-test runs leave the counters unchanged; other runs start a new run number and clear
        /// the aborted flag and the measurement totals.
        /// </summary>
        private void UpdateRunNumber()
        {
            if (ActiveRunSettings != null && !ActiveRunSettings.SkipTestMode && RunAutomationStorage != null)
            {
                RunAutomationStorage.RunNr++;
                RunAutomationStorage.AutomationAborted = false;
                RunAutomationStorage.TotalNrMeasurements = 0;
                RunAutomationStorage.TotalNrFailedMeasLastRun = 0;
            }
        }

        /// <summary>
        /// Only when VerifyAllCameras is set: each computer-vision camera saves a test picture to
        /// test.png under PicturePath, and the file is deleted before and after each attempt. The
        /// first failure stops the loop and, after the checks, leads to a CameraNotWorkingError
        /// exception.
        /// </summary>
        private async Task VerifyAllAvailableCamerasAsync()
        {
            if (VerifyAllCameras)
            {
                var tester = GetTester();
                var runSettings = GetActiveRunSettings();
                if (tester != null && runSettings != null)
                {
                    bool cameraError = false;
                    string cameraSerialNumbersWithProblems = null;

                    // Path.Combine throws when PicturePath is null, so the picture path must be
                    // set when this check is on.
                    var picturePath = Path.Combine(runSettings.PicturePath, "test.png");

                    var cameras = tester.GetAllCamerasUsedForComputerVision().ToArray();
                    if (cameras.Any())
                    {
                        foreach (var camera in cameras)
                        {
                            try
                            {
                                if (File.Exists(picturePath))
                                {
                                   File.Delete(picturePath);
                                }
                                await camera.Camera.SaveCameraPictureAsync(this, picturePath, camera.Camera.RecallImageFormat()).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                cameraError = true;
                                cameraSerialNumbersWithProblems += cameraSerialNumbersWithProblems == null ? string.Empty : ",";
                                WELRORA.UtilsManaged.Utils.HandleExpectedException(ex, false);
                            }
                            finally
                            {
                                if (File.Exists(picturePath))
                                {
                                    File.Delete(picturePath);
                                }
                            }
                            // Stops after the first faulty camera; later cameras are not tried.
                            if (cameraError)
                                break;
                        }
                    }

                    // check if default pattern camera is working, because this camera is not returned by ITester.GetAllCamerasUsedForComputerVision()
                    if (!cameraError)
                    {
                        try
                        {
                            ICameraServiceUi defaultPatternCamera =
                                tester.CameraFromStagePosition(StagePosition.ToolOrInspectionReference);

                            if (defaultPatternCamera != null)
                            {
                                if (File.Exists(picturePath))
                                {
                                    File.Delete(picturePath);
                                }
                                try
                                {
                                    await defaultPatternCamera.SaveCameraPictureAsync(this, picturePath,
                                        defaultPatternCamera.RecallImageFormat()).ConfigureAwait(false);
                                }
                                catch (Exception ex)
                                {
                                    cameraError = true;
                                    WELRORA.UtilsManaged.Utils.HandleExpectedException(ex, false);
                                }
                                finally
                                {
                                    if (File.Exists(picturePath))
                                    {
                                        File.Delete(picturePath);
                                    }
                                }
                            }                          
                        }

                        catch (Exception ex)
                        {
                            WELRORA.UtilsManaged.Utils.HandleExpectedException(ex, false);
                        }

                    }
                    if (cameraError)
                        throw new RunAutomationException("Problem with camera('s) on the tester. Camera's with problems are: " + cameraSerialNumbersWithProblems, AutomationApplicationErrors.CameraNotWorkingError);
                }
            }
        }

        /// <summary>
        /// Reverses UpdateRunNumber for an aborted run: the run number goes back down by one and
        /// the storage is marked aborted, under the same skip-test and null conditions.
        /// </summary>
        internal void CorrectRunNumber()
        {
            if (ActiveRunSettings == null)
                return;

            if (ActiveRunSettings != null && !ActiveRunSettings.SkipTestMode && RunAutomationStorage != null)
            {
                RunAutomationStorage.AutomationAborted = true;
                RunAutomationStorage.RunNr--;
            }
        }

        public void ResetSampleDefinitionCounters()
        {
            var definitions = SampleDefinitions;
            if (definitions != null && definitions.Count > 0)
            {
                foreach (var sampleDefinition in definitions)
                {
                    sampleDefinition.ResetLastSequenceNumbers();
                }
            }
        }

        /// <summary>
        /// Requires AutomationModelServices. The service is first told which automation and tester
        /// are meant, then each definition is read by index; ones with DefinitionNr of 0 or less or
        /// no method are dropped. Choices.Add throws on a repeated DefinitionNr.
        /// </summary>
        public void UpdateSampleDefinitions()
        {
            var tester = GetTester();
            AutomationModelServices.SetAutomation(AutomationName, AutomationNr, tester);
            var nrDefinitions = AutomationModelServices.CountSampleDefinitions();
            // Both collections are cleared together so Choices and SampleDefinitions always
            // describe the same set.
            SampleDefinitions.Clear();
            Choices.Clear();
            if (nrDefinitions > 0)
                for (var i = 0; i < nrDefinitions; i++)
                {
                    var sampledef = new SampleDefinition();
                    AutomationModelServices.GetSampleDefinition(i, out var definitionNr, out var name, out var method, out var formId, out var resultCodeNr, out var forceRange);
                    if (definitionNr > 0 && method != null)
                    {
                        sampledef.DefinitionNr = definitionNr;
                        sampledef.Method = method;
                        sampledef.FormNr = formId;
                        sampledef.DefaultResultCodeNr = resultCodeNr;
                        sampledef.ForceRange = forceRange;
                        // Sample size settings are copied from the method when the definition is
                        // built.
                        sampledef.FixedSampleSize = method.FixedSampleSize;
                        sampledef.SampleSize = method.SampleSize;
                        SampleDefinitions.Add(sampledef);
                        Choices.Add(sampledef.DefinitionNr, name);
                    }
                }
        }

        /// <summary>
        /// Checks the direct references first; with checkIndirectReferences it then follows each
        /// referenced automation's references, sharing one visited set across all branches.
        /// </summary>
        public bool HasReferenceTo(int automationNumber, bool checkIndirectReferences)
        {
            var myAutomationReferences = GetEntriesOfType<AutomationReferenceEntry>();

            foreach (var AutomationReference in myAutomationReferences)
            {
                if (AutomationReference.SelectedAutomationId == automationNumber)
                {
                    return true;
                }
            }

            if (checkIndirectReferences)
            {
                var visited = new HashSet<int>();
                foreach (var AutomationReference in myAutomationReferences)
                {
                    if (HasIndirectReferenceTo(AutomationReference.SelectedAutomationId, automationNumber, visited))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the referenced automation from AutomationDataService and returns true when it
        /// references the target directly or through its own references. The visited set stops
        /// repeated loads and endless recursion: if this refers to 5, 5 to 7 and 7 to 3, asking for
        /// 3 visits {5,7} and returns true.
        /// </summary>
        private bool HasIndirectReferenceTo(int referencedAutomationId, int automationNumber, HashSet<int> visited)
        {
            if (!visited.Add(referencedAutomationId))
                return false;
            var referencedAutomation = GetAutomationFromByteArray(AutomationDataService.GetAutomationBytes(referencedAutomationId), GetTester());
            var references = referencedAutomation.GetEntriesOfType<AutomationReferenceEntry>();
            if (references.Any(r => r.SelectedAutomationId == automationNumber))
                return true;
            foreach (var reference in references)
            {
                if (HasIndirectReferenceTo(reference.SelectedAutomationId, automationNumber, visited))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when this automation reaches automationNumber through its references; otherwise
        /// each referenced automation is loaded and asked whether it reaches itself.
        /// </summary>
        public bool HasCycle(int automationNumber)
        {
            if (HasReferenceTo(automationNumber, true))
                return true;

            foreach (var AutomationReference in GetEntriesOfType<AutomationReferenceEntry>())
            {
                if (
                    GetAutomationFromByteArray(AutomationDataService.GetAutomationBytes(
                        AutomationReference.SelectedAutomationId), GetTester()).
                        HasCycle(AutomationReference.SelectedAutomationId))
                    return true;
            }
            return false;
        }

        public void SetTester(ITester tester)
        {
            // Stored only in ActiveRunSettings, so GetTester returns null when the run settings
            // are missing.
            ActiveRunSettings.Tester = tester;
        }

        /// <summary>
        /// Returns true only when a tester is present and not stalled; every other case writes a
        /// trace line and returns false.
        /// </summary>
        public bool MachineReadyToMove()
        {
            var tester = GetTester();
            if (tester != null)
            {
                if (!tester.MachineStalled)
                {
                    return true;
                }
                else
                {
                    Trace.WriteLine("  -o-o- Machine stalled");
                }
            }
            if (ActiveRunSettings == null)
            {
                Trace.WriteLine("  -o-o- No runsettings");
                return false;
            }
            Trace.WriteLine("  -o-o- No tester");
            return false;
        }

        protected override int GetAutomationDepth()
        {
            return GetDepth();
        }

        protected override bool IsPauseRequested()
        {
            return ShouldPause;
        }

        public virtual void OnNumberOfEntriesDetermined(int e)
        {
            NumberOfEntriesDetermined?.Invoke(this, e);
        }

        protected virtual void OnEntryExecuted(AutomationEntry entry)
        {
            // The entry, not the automation, is the sender, so handlers get the finished entry
            // from sender.
            EntryExecuted?.Invoke(entry, EventArgs.Empty);
        }

        private void ResetSampleDefinitions()
        {
            // Each definition's method starts a new sample and resets its parameters, and the
            // stored sample numbers are cleared; this runs only for top-level executions.
            if (SampleDefinitions != null && SampleDefinitions.Count > 0)
            {
                foreach (var sampledef in SampleDefinitions)
                {
                    sampledef.Method.NewSampleStarted();
                    sampledef.Method.ResetParameters();
                    sampledef.ClearSampleNumbers();
                }
            }
        }

        private void BuildKnownNamesList()
        {
            // Collects pattern, fiducial and matrix names from the entry tree; duplicates are
            // removed so each name appears once.
            _knownNameStore = GetEntriesOfType<PatternEntry>().Select(p => p.Name).Concat(
                GetEntriesOfType<SetFiducialEntry>().Select(p => p.Name)).Concat(
                    GetEntriesOfType<MatrixEntry>().Select(p => p.Name)).ToList();
            _knownNameStore = _knownNameStore.Distinct().ToList();
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing; run settings are disposed only on an explicit dispose,
            // after which GetTester and GetActiveRunSettings return null.
            if (_disposed) return;
            if (disposing)
            {
                ActiveRunSettings?.Dispose();
                ActiveRunSettings = null;
            }
            _disposed = true;
            base.Dispose(disposing);
        }

        private bool _disposed;
    }
}
