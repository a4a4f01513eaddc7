/*
 * Serves an automation stored in the database to the automation runner. SetAutomation stores the
 * automation number and loads its sample definitions through the tester repository; after that,
 * the getters read settings, sample definitions and methods through the same repository, and
 * SaveAutomation writes the script bytes back. The image processing, Secsgem fablink, substrate
 * map and autograding service objects are only held and handed back. The remote host parameters
 * live in a static field, so every instance sees the same value.
 */
namespace WELRORA.DatabaseFunctionality {
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using WELRORA.Autograding.ServiceUI;
    using WELRORA.Shapes;
    using WELRORA.MoveApi;
    using WELRORA.SharedClasses;
    using WELRORA.SPCDatabase;
    using WELRORA.SPCModel;
    using WELRORA.CondorSigma;
    using WELRORA.UtilsManaged;
    using WELRORA.DatabaseFunctionality.TesterRepository;

    #endregion

    /// <summary>
    /// This class shall be instantiated for automation execution in manual mode.
    /// It is based on data from the database.
    /// Thus the process used inside will be re-loaded from database each time. This is necessary
    /// for the display of meta-waferrecords since the meta-wafer planitem only references the sample-definition.
    /// Otherwise we could not update the texts!
    /// </summary>
    public class AutomationModelServicesForDatabase : IAutomationModelServices {
        private ITester _tester;
        private int? _automationNr;
        private string _automationName;
        private List<WELRORA.SPCDatabase.MACR_SampleDefinitions> _sampledefinitions;
        private WELRORA.SharedClasses.IAutomationContainerControl _control;
        private WELRORA.SharedClasses.IMachineParameters _machineParameters;
        private ITesterRepository _repository;
        private WELRORA.Autograding.ServiceUI.IAutogradingServiceUI _autogradingServiceUi;

        private object _imageprocessingserviceobject;
        private object _secsgemfablinkserviceobject;
        private readonly object _substrateMapServiceObject;
        private static RemoteHostParameters _s_remoteHostParameters;

        public RemoteHostParameters RemoteHostParameters {
            get {
                return _s_remoteHostParameters;
            }
            set {
                _s_remoteHostParameters = value;
            }
        }

        /// <summary>
        /// The automation number and name stay unset until SetAutomation; until then
        /// GetAutomationSettings returns defaults and GetMatrixLocationStringForAutomation returns
        /// null.
        /// </summary>
        public AutomationModelServicesForDatabase(
            IMachineParameters machineParameters,
            ITesterRepository repository,
            IAutogradingServiceUI autogradingServiceUi,
            ITester tester,
            object subStrateMapServiceObject) {
            this._machineParameters = machineParameters;
            this._repository = repository;
            this._autogradingServiceUi = autogradingServiceUi;
            this._substrateMapServiceObject = subStrateMapServiceObject;
            this._tester = tester;
        }

        //post cond: the automation attributes must be set properly!!! 
        //           The setting of continuous, especially must be done in "SetAutomation" travelparameters
        public void GetAutomationSettings(
            ITester tester,
            out bool continuous,
            out double safezheight,
            out string name,
            out Velocity lowspeed,
            out Velocity maxspeed,
            out string measurementpictureextension) {
            // These defaults hold when no automation number is set or the repository finds no
            // automation; only the picture extension can still change below.
            continuous = false;
            safezheight = 0;
            name = null;
            lowspeed = null; //no "speed setting" for manual measuring
            maxspeed = null;
            measurementpictureextension = "png"; //default

            if (!this._automationNr.HasValue) {
                return;
            }

            MACR_Automations automation = this._repository.TryGetAutomation(this._automationNr.Value);

            if (automation != null) {
                continuous = automation.MACR_Continuous;
                safezheight = automation.MACR_SaveZHeight;
                name = automation.MACR_AutomationName;
                // The repository fills both speeds from the entity, and either may come back null;
                // the checks below cover both cases.
                this._repository.GetAutomationSpeeds(automation, out maxspeed,  out lowspeed );
                // Fallback: the tester's maximum axis speeds, with p fixed at 7200, checked by
                // GetVerifiedSpeed; a max speed read from the database is used as returned.
                if (maxspeed == null){
                    tester.GetMaxSpeeds(out double maxx, out double maxy, out double maxz);
                    maxspeed = new Velocity {
                        x = maxx,
                        y = maxy,
                        z = maxz,
                        p = 7200
                    };
                    // do not enforce legacy FastXYSpeed = 365 and FastZSpeedmaximum = 175
                    maxspeed = tester.GetVerifiedSpeed(maxspeed);
                }

                // With no stored low speed, low speed copies the max values into a new Velocity,
                // e.g. max x=300 gives low x=300, so both run at the same speed.
                if (lowspeed == null) {
                    lowspeed = new Velocity {
                        x = maxspeed.x,
                        y = maxspeed.y,
                        z = maxspeed.z,
                        p = maxspeed.p
                    };
                }
                else {
                    // do not enforce legacy stupid restrictions in case of given entries in the DB
                    lowspeed = tester.GetVerifiedSpeed(lowspeed);
                }
            }

            // Read independently of the automation, so it replaces the png default even when no
            // automation is set.
            if (this._machineParameters != null) {
                measurementpictureextension = this._machineParameters.GetPictureExtension();
            }
        }

        public string GetAutomationName() {
            return this._automationName;
        }

        public int? GetAutomationNr() {
            return this._automationNr;
        }

        /// <summary>
        /// Null when no automation is selected; otherwise the repository's list for that number.
        /// </summary>
        public List<string> GetMatrixLocationStringForAutomation() {
            if (!this._automationNr.HasValue) {
                return null;
            }
            return this._repository.GetMatrixLocationStringForAutomation(this._automationNr.Value);
        }

        public ITester GetTester() {
            return this._tester;
        }

        /// <summary>
        /// The old control's data context is disposed before a new test screen is created for this
        /// service, so replacing the control does not leave the previous context open.
        /// </summary>
        public void SetBaseControl() {
            //dispose old
            if (this._control != null) {
                this._control.DisposeDataContext();
                this._control = null;
            }

            this._control = SPCModel.GetTestScreenInAutomationMode(this._autogradingServiceUi, this);
        }

        public IAutomationContainerControl GetBaseControl() {
            return this._control;
        }

        public IMachineParameters GetMachineParameters() {
            return this._machineParameters;
        }

        /// <summary>
        /// Zero before SetAutomation, which matches the bound that GetSampleDefinition checks.
        /// </summary>
        public int CountSampleDefinitions() {
            if (this._sampledefinitions != null) {
                return this._sampledefinitions.Count;
            }
            return 0;
        }

        public void GetSampleDefinition(
            int counter,
            out int definitionNr,
            out string definitionName,
            out IMethod method,
            out int? formnr,
            out long? defaultResultCode,
            out double? forcerange) {
            definitionNr = 0;
            method = null;
            formnr = null;
            definitionName = null;
            defaultResultCode = null;
            forcerange = null;
            // Valid counters run from 0 to Count-1: with 3 definitions, counter 3 or -1 returns
            // every out value at its default.
            if ((this._sampledefinitions != null) && (counter > -1) && (counter < this._sampledefinitions.Count)) {
                MACR_SampleDefinitions definition = this._sampledefinitions[counter];

                if (definition != null) {
                    definitionNr = definition.MACR_DefinitionNr;
                    definitionName = definition.MACR_DefinitionDescription;

                    // Method data needs both a method number and a repository; without them the
                    // definition still reports its number, name and form number.
                    if (definition.MACR_MethodNr.HasValue && this._repository != null) {
                        METH_Methods methodEnt = this._repository.TryGetMethodByNumber(definition.MACR_MethodNr.Value, true);

                        if (methodEnt != null) {
                            forcerange = methodEnt.METH_SensorMaxForceRange;
                            defaultResultCode = methodEnt.METH_ResultcodeIndex;
                            method = this._repository.GetMethodSetting(methodEnt);
                        }
                    }

                    formnr = definition.MACR_FormNr;
                }
            }
        }


        /// <summary>
        /// Reads _automationNr.Value without a HasValue check, so it throws
        /// InvalidOperationException before SetAutomation. Returns true when the stored automation
        /// or its blob is missing, when the given bytes are null, or when the contents differ;
        /// equal non-null arrays give false.
        /// </summary>
        public bool CheckIfStorageIsRequired(byte[] automationtostore) {
            MACR_Automations automation = this._repository.TryGetAutomation(this._automationNr.Value);

            // if storage is required - cause it won't be done when tester is closed
            return automation?.MACR_Automation == null
                   || automationtostore == null
                   || !Utils.ArraysEqual( automationtostore, automation.MACR_Automation);
        }

        /// <summary>
        /// Throws when no number is set; if the repository no longer has the automation, the bytes
        /// are dropped without error.
        /// </summary>
        public void SaveAutomation(byte[] automationtostore) {
            if (!this._automationNr.HasValue) {
                throw new ArgumentException("For database storage the automation number must be set!");
            }

            MACR_Automations automation = this._repository.TryGetAutomation(this._automationNr.Value);

            if (automation != null) {
                automation.MACR_Automation = automationtostore;
                this._repository.SavePendingChanges();
            }
        }

        /// <summary>
        /// Replaces the tester given to the constructor and reloads the sample definitions, so
        /// later CountSampleDefinitions and GetSampleDefinition calls use this automation's list.
        /// </summary>
        public void SetAutomation(string name, int? automationNr, ITester tester) {
            if (!automationNr.HasValue) {
                throw new ArgumentException("For database storage the automation number must be set!");
            }

            this._automationNr = automationNr.Value;
            this._automationName = name;
            this._tester = tester;

            // needed for using the stored sampledefinitions
            this._sampledefinitions = this._repository.GetSampleDefinitionsForAutomation(automationNr.Value);
        }

        public void SetImageProcessingService(object imageprocessingserviceobject) {
            this._imageprocessingserviceobject = imageprocessingserviceobject;
        }

        public object GetImageProcessingService() {
            return this._imageprocessingserviceobject;
        }

        public object GetSecsgemFablinkService() {
            return this._secsgemfablinkserviceobject;
        }

        public void SetSecsgemFablinkService(object secsgemfablinkserviceobject) {
            this._secsgemfablinkserviceobject = secsgemfablinkserviceobject;
        }

        public object GetSubstrateMapService() {
            return this._substrateMapServiceObject;
        }
        /// <summary>
        /// An object that does not implement IAutogradingServiceUI becomes null through the as
        /// cast, and SetBaseControl then passes that null on.
        /// </summary>
        public void SetAutogradingService(object autogradingserviceobject) {
            this._autogradingServiceUi = autogradingserviceobject as WELRORA.Autograding.ServiceUI.IAutogradingServiceUI;
        }
    }
}
