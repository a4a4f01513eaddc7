using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WELRORA.AutomationDataService.Bootstrapper;
using WELRORA.AutomationDataService.Models;
using WELRORA.AutomationDataService.Services;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using IMethod = WELRORA.CondorSigma.IMethod;
using MACR_Automations = WELRORA.SPCDatabase.MACR_Automations;
using MACR_SampleDefinitions = WELRORA.SPCDatabase.MACR_SampleDefinitions;
using METH_Methods = WELRORA.SPCDatabase.METH_Methods;
using FORM_Forms = WELRORA.SPCDatabase.FORM_Forms;

namespace WELRORA.AutomationDataService.ServiceUI
{
    /// <summary>
    /// Facade over IAutomationDataService: every member forwards to the service resolved in
    /// Initialize, so Initialize must run before any other member or the null service field throws.
    /// </summary>
    public class AutomationDataServiceUI : IAutomationDataServiceUI
    {
        /// <summary>
        /// Built once in the constructor; each instance owns its own container, so two facades do
        /// not share the single-instance service.
        /// </summary>
        private readonly GenericContainerBuilder _automationDataServiceContainer;
        private IAutomationDataService _automationDataService;

        public AutomationDataServiceUI()
        {
            // Bootstrap only registers types; Build must follow before Resolve can be used in
            // Initialize.
            _automationDataServiceContainer = new AutomationDataServiceContainer().Bootstrap();
            _automationDataServiceContainer.Build();
        }

        /// <summary>
        /// Resolves the service and hands it a fresh AutomationDataModel, so any names gathered by
        /// an earlier Initialize are dropped. The service loads the automations at once, which
        /// fills the known-name dictionary.
        /// </summary>
        public void Initialize(ITesterRepository repository, ISPCDataProviderSettings dataProviderSettings, ITester tester)
        {
            // The container registers the service as a single instance, so calling Initialize
            // again re-initializes the same service object rather than creating a new one.
            _automationDataService = _automationDataServiceContainer.Resolve<IAutomationDataService>();
            _automationDataService.Initialize(new AutomationDataModel() , repository, dataProviderSettings, tester);
        }

        /// <summary>
        /// Returns all automation recipies of the database.
        /// </summary>
        /// <returns>List of AutomationRecipes</returns>
        public List<AutomationRecipe> GetAllAutomationRecipies()
        {
            // Returns null, not an empty list, when the database holds no automations.
            return _automationDataService.GetAllAutomationRecipies();
        }

        /// <summary>
        /// Retrieves an automation from the database, the default automation byte array.
        /// </summary>
        /// <returns>Byte array of automation.</returns>
        public byte[] GetAutomationBytes(int automationNumber)
        {
            // Null when there is no repository or no automation with this number.
            return _automationDataService.GetAutomationBytes(automationNumber);
        }

        /// <summary>
        /// Retrieves an automation from the database, the default automation byte array.
        /// </summary>
        /// <param name="lowSpeed"></param>
        /// <param name="maxSpeed"></param>
        /// <returns>Byte array of automation.</returns>
        public byte[] GetAutomationBytes(int automationNumber,out Velocity lowSpeed, out Velocity maxSpeed)
        {
            // Both speeds start as null and stay null when there is no repository.
            return _automationDataService.GetAutomationBytes(automationNumber,out lowSpeed, out maxSpeed);
        }

        /// <summary>
        /// Gets all known known automationnames and numbers.
        /// </summary>
        /// <returns>Dictiopnary of automationnames with the automationnumber as the index.</returns>
        public Dictionary<int,string> GetKnownAutomationNames()
        {
            // Returns the live dictionary held by the model, not a copy; changes made by the
            // caller are seen by the service.
            return _automationDataService.GetKnownAutomationNames();
        }

        /// <summary>
        /// This method loads all the automations from either the database or from 
        /// the file system into this MachineEditor.
        /// </summary>
        public IEnumerable<MACR_Automations> LoadAutomations()
        {
            // Also rebuilds the known-name dictionary; returns null when the service has no
            // repository.
            return _automationDataService.LoadAutomations();
        }

        /// <summary>
        /// This method inserts a new MACR_Automations object.
        /// </summary>
        public MACR_Automations InsertAutomation()
        {
           // The new row's number and name are added to the known names at once.
           return _automationDataService.InsertAutomation();
        }

        /// <summary>
        /// Deletes the MACR_automations entry the database..
        /// </summary>
        public void DeleteAutomation(MACR_Automations automationToDelete)
        {
            // The number is also removed from the known names.
            _automationDataService.DeleteAutomation(automationToDelete);
        }

        /// <summary>
        /// Deletes all the MACR_automations entries the database..
        /// </summary>
        public void DeleteAllAutomations()
        {
            // The known-name dictionary is left as it is; call LoadAutomations afterwards to bring
            // it back in line with the database.
            _automationDataService.DeleteAllAutomations();
        }

        /// <summary>
        /// Adds a new automationname in the dictionary with knownAutomationNames with it's automationnumber as the index.
        /// </summary>
        /// <param name="automationNumber"></param>
        /// <param name="automationName"></param>
        public void AddOrUpdateKnownAutomationName(int automationNumber, string automationName)
        {
            // Overwrites the name when the number is already present, so this never throws on a
            // duplicate number.
            _automationDataService.AddOrUpdateKnownAutomationName(automationNumber, automationName);
        }

        /// <summary>
        /// Returns the number of the automation based on the autormationname.
        /// </summary>
        /// <param name="automationName"></param>
        /// <returns>Number of automation.</returns>
        public int GetAutomationNumber(string automationName)
        {
            // Returns -1 when no automation has this name.
            return _automationDataService.GetAutomationNumber(automationName);
        }

        /// <summary>
        /// Counts the number of sampledefinitions based on the automation number.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>Int of the number of sampledefinitions.</returns>
        public int CountSampleDefinitionsForAutomation(int automationNr)
        {
            // Returns 0 when the repository gives no list.
            return _automationDataService.CountSampleDefinitionsForAutomation(automationNr);
        }

        /// <summary>
        /// Sets the sampledefinitions for a selected automation (number).
        /// </summary>
        /// <param name="automationNr"></param>
        /// <param name="sampleDefinitions"></param>
        /// <param name="choices"></param>
        public void SetSampleDefinitionsForAutomationNr(int automationNr,List<ISampleDefinition> sampleDefinitions,Dictionary<int, string> choices)
        {
            // The caller's list must hold at least as many entries as the automation has sample
            // definitions; items are matched by position. The choices dictionary is cleared first
            // and then refilled.
            _automationDataService.SetSampleDefinitionForAutomationNr(automationNr,sampleDefinitions,choices);
        }

        /// <summary>
        /// This method returns all IMethod objects in this SampleDefinition object.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IMethodExport> GetAllMethodsForAutomation(MACR_Automations automation)
        {
            // Null for a null automation; only methods that also implement IMethodExport are
            // returned.
            return _automationDataService.GetAllMethodsForAutomation(automation);
        }

        /// <summary>
        /// Returns the relevant piece of the barcode for a set automation (based on the selector).
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns>String of the relevant piece of the barcode</returns>
        public string GetRelevantPieceOfBarcode(string barCode)
        {
            return _automationDataService.GetRelevantPieceOfBarcode(barCode);
        }

        /// <summary>
        /// Returns all Automations based on the relevant piece of a barcode (information).
        /// </summary>
        /// <param name="relavantBarcode"></param>
        /// <param name="testerSerialNr"></param>
        /// <returns>List of automations with a certain relevant piece of barcode</returns>
        public List<MACR_Automations> GetAllAutomationsWithBarcode(string relavantBarcode, string testerSerialNr)
        {
            return _automationDataService.GetAllAutomationsWithBarcode(relavantBarcode, testerSerialNr);
        }

        /// <summary>
        /// Returns all Automations based on te given name of an automation.
        /// </summary>
        /// <param name="automationName"></param>
        /// <returns>List of automations with given name.</returns>
        public List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName)
        {
            return _automationDataService.GetAllAutomationsWithAutomationName(automationName);
        }

        /// <summary>
        /// Sees if automation name exists more then once (forex. to prevent multiple auotmations with the same name.)
        /// </summary>
        /// <param name="automation"></param>
        /// <returns>True if it exists more then once, else false</returns>
        public bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation)
        {
            return _automationDataService.CheckIfAutomationNameExistsMoreThenOnce(automation);
        }

        /// <summary>
        /// Exports the selected automationscript to a certain file location.
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="automationScript"></param>
        /// <param name="importExportPreparer"></param>
        /// <param name="comment"></param>
        /// <param name="exportEmbeddedXmlInCData"></param>
        /// <returns>String with path of export location</returns>
        public string ExportAutomation(string pathName, MACR_Automations automationScript, IPrepareByteArrayForImportExport importExportPreparer, string comment, bool exportEmbeddedXmlInCData = false)
        {
            // exportEmbeddedXmlInCData defaults to false, as on the service.
            return _automationDataService.ExportAutomation(pathName, automationScript, importExportPreparer, comment, exportEmbeddedXmlInCData);
        }

        /// <summary>
        /// Imports an xml script into the program and re-uses the automation script.
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="importExportPreparer"></param>
        /// <param name="convertLeadframeLoadEntryToSetUseLeadframeEntries"></param>
        /// <param name="newAutomationName"></param>
        /// <returns>An automation script in a database object.</returns>
        public MACR_Automations ImportAutomation(string pathName, IPrepareByteArrayForImportExport importExportPreparer, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName = null)
        {
            // newAutomationName null is passed on as is; the service always adds false as the last
            // repository argument.
            return _automationDataService.ImportAutomation(pathName, importExportPreparer, convertLeadframeLoadEntryToSetUseLeadframeEntries, newAutomationName);
        }
        
        /// <summary>
        /// Save any changes (to the database).
        /// </summary>
        public void SavePendingChanges()
        {
            // Nothing reaches the database until this is called, for inserts and deletes made
            // through this facade as well.
            _automationDataService.SavePendingChanges();
        }

        /// <summary>
        /// Gets all the excluded testers for a certain list of automations.
        /// </summary>
        /// <param name="automations"></param>
        /// <returns>List of testers that are excluded for a certain list of automations.</returns>
        public List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations)
        {
            return _automationDataService.ExcludedTestersforAutomations(automations);
        }

        /// <summary>
        /// Saves or deletes all the excluded testers for a given list of testers (database is changed).
        /// </summary>
        /// <param name="testers"></param>
        /// <param name="automations"></param>
        public void SaveExcludedTestersForAutomations(List<BaseContainsTesterSettingNr> testers, IList automations)
        {
            _automationDataService.SaveExcludedTestersForAutomations(testers, automations);
        }

        /// <summary>
        /// Gets al the matrixlocation strings for a matrix of an automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>List of matrix location strings (baseframe, loadframe, unloadframe).</returns>
        public List<string> GetMatrixLocationStringsForAutomation(int automationNr)
        {
            return _automationDataService.GetMatrixLocationStringsForAutomation(automationNr);
        }

        /// <summary>
        /// This method inserts a new MACR_SampleDefinitions object.
        /// </summary>
        MACR_SampleDefinitions IAutomationDataServiceUI.InsertSampleDefinition(int automationNr)
        {
            // Explicit interface implementation: only callable through an IAutomationDataServiceUI
            // reference.
            return _automationDataService.InsertSampleDefinition(automationNr);
        }

        /// <summary>
        /// Gets all the sampledefinitions for a specific automation(number).
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>List of sampledefinitions.</returns>
        List<MACR_SampleDefinitions> IAutomationDataServiceUI.GetSampleDefinitionsForAutomation(int automationNr)
        {
            // Explicit interface implementation, like InsertSampleDefinition.
            return _automationDataService.GetSampleDefinitionsForAutomation(automationNr);
        }

        /// <summary>
        /// Sets a specific sampledefinition (method).
        /// </summary>
        /// <param name="sampleDefinition"></param>
        /// <param name="pullMethod"></param>
        public void SetEasyAutomationSampleDefinition(MACR_SampleDefinitions sampleDefinition, bool pullMethod)
        {
            // Writes a new method number and description into the passed row but does not save
            // that row; call SavePendingChanges afterwards.
            _automationDataService.SetEasyAutomationSampleDefinition(sampleDefinition, pullMethod);
        }

        /// <summary>
        /// Checks if AutomationEntries exists for a certain automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>True if automationentries exist else: False.</returns>
        public bool CheckIfAutomationEntriesExistForAutomation(int automationNr)
        {
            return _automationDataService.CheckIfAutomationEntriesExistForAutomation(automationNr);
        }

        /// <summary>
        /// Gets all the forms for a certain tester or a "none" form (if specefied).
        /// </summary>
        /// <param name="testerSerialNr"></param>
        /// <param name="includeNone"></param>
        /// <returns>A list of forms.</returns>
        public List<FORM_Forms> GetAllForms(string testerSerialNr, bool includeNone)
        {
            // With includeNone the none form is always first, even when the tester has no forms.
            return _automationDataService.GetAllForms(testerSerialNr, includeNone);
        }

        /// <summary>
        /// Forwards the deletion; the change is only stored by SavePendingChanges.
        /// </summary>
        public void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition)
        {
            _automationDataService.DeleteSampleDefinition(sampleDefinition);
        }

        /// <summary>
        /// Gets a method from the database based on an automationnumber.
        /// </summary>
        /// <param name="methodNr"></param>
        /// <returns>Databaseobject of methods.</returns>
        public METH_Methods GetMethodByNumber(int methodNr)
        {
            return _automationDataService.GetMethodByNumber(methodNr);
        }

        /// <summary>
        /// Gets a method from the database based on an a method number.
        /// </summary>
        /// <param name="methodNr"></param>
        /// <returns>Method settings object.</returns>
        public ISPCMethods GetSPCMethodByNumber(int methodNr)
        {
            return _automationDataService.GetSPCMethodByNumber(methodNr);
        }

        /// <summary>
        /// Copies the inputted method.
        /// </summary>
        /// <param name="methodToCopy"></param>
        /// <param name="automation"></param>
        /// <returns>A copy of the original method.</returns>
        public ISPCMethods CopyMethod(ISPCMethods methodToCopy, bool automation)
        {
            return _automationDataService.CopyMethod(methodToCopy, automation);
        }

        /// <summary>
        /// Gets the setting of a method based on db.object method.
        /// </summary>
        /// <param name="method"></param>
        /// <returns>Setting object.</returns>
        public object GetMethodSetting(METH_Methods method)
        {
            return _automationDataService.GetMethodSetting(method);
        }

        /// <summary>
        /// Gets the methods as an object (from a setting object input).
        /// </summary>
        /// <param name="methodSetting"></param>
        /// <returns>Method as object.</returns>
        public ISPCMethods InsertMethodObject(object methodSetting)
        {
            return _automationDataService.InsertMethodObject(methodSetting);
        }

        /// <summary>
        /// Deletes a method of the ISPCMethod object from the database.
        /// </summary>
        /// <param name="method"></param>
        public void DeleteMethod(ISPCMethods method)
        {
            _automationDataService.DeleteMethod(method);
        }

        /// <summary>
        /// Gets all the relevant settings of an automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <param name="lowSpeed"></param>
        /// <param name="maxSpeed"></param>
        /// <param name="automationName"></param>
        /// <param name="continious"></param>
        /// <param name="safeZHeight"></param>
        public void GetAutomationSettingsFromDatabase(int automationNr, out Velocity lowSpeed, out Velocity maxSpeed, out string automationName,
            out bool continious, out double safeZHeight)
        {
            // All out values keep their defaults (nulls, false, 0) when the number is not found.
            _automationDataService.GetAutomationSettingsFromDatabase(automationNr, out lowSpeed, out maxSpeed, out automationName, out continious, out safeZHeight);
        }
    }
}
