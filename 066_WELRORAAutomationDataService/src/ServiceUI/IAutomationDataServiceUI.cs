using System.Collections;
using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using MACR_Automations = WELRORA.SPCDatabase.MACR_Automations;
using MACR_SampleDefinitions = WELRORA.SPCDatabase.MACR_SampleDefinitions;
using METH_Methods = WELRORA.SPCDatabase.METH_Methods;
using FORM_Forms = WELRORA.SPCDatabase.FORM_Forms;

namespace WELRORA.AutomationDataService.ServiceUI
{
    /// <summary>
    /// Class to handle all UI interactions for automation editor/viewer
    /// </summary>
    public interface IAutomationDataServiceUI
    {
        /// <summary>
        /// This method initializes the automation data service with general settings.
        /// </summary>
        void Initialize(ITesterRepository repository, ISPCDataProviderSettings dataProviderSettings, ITester tester);

        /// <summary>
        /// Returns all automation recipies of the database.
        /// </summary>
        /// <returns>List of AutomationRecipes</returns>
        List<AutomationRecipe> GetAllAutomationRecipies();

        /// <summary>
        /// Retrieves an automation from the database, the default automation byte array.
        /// </summary>
        /// <returns>Byte array of automation.</returns>
        byte[] GetAutomationBytes(int automationNumber);

        /// <summary>
        /// Retrieves an automation from the database, the default automation byte array.
        /// </summary>
        /// <param name="lowSpeed"></param>
        /// <param name="maxSpeed"></param>
        /// <returns>Byte array of automation.</returns>
        byte[] GetAutomationBytes(int automationNumber, out Velocity lowSpeed, out Velocity maxSpeed);

        /// <summary>
        /// Gets all known known automationnames and numbers.
        /// </summary>
        /// <returns>Dictiopnary of automationnames with the automationnumber as the index.</returns>
        Dictionary<int, string> GetKnownAutomationNames();

        /// <summary>
        /// This method loads all the automations from either the database or from
        /// the file system into this MachineEditor.
        /// </summary>
        IEnumerable<MACR_Automations> LoadAutomations();

        /// <summary>
        /// This method inserts a new MACR_Automations object.
        /// </summary>
        MACR_Automations InsertAutomation();

        /// <summary>
        /// Deletes the MACR_automations entry the database..
        /// </summary>
        void DeleteAutomation(MACR_Automations automationToDelete);

        /// <summary>
        /// Deletes all the MACR_automations entries the database..
        /// </summary>
        void DeleteAllAutomations();

        /// <summary>
        /// Adds a new automationname in the dictionary with knownAutomationNames with it's automationnumber as the index.
        /// </summary>
        /// <param name="automationNumber"></param>
        /// <param name="automationName"></param>
        void AddOrUpdateKnownAutomationName(int automationNumber, string automationName);

        /// <summary>
        /// Returns the number of the automation based on the autormationname.
        /// </summary>
        /// <param name="automationName"></param>
        /// <returns>Number of automation.</returns>
        int GetAutomationNumber(string automationName);

        /// <summary>
        /// Counts the number of sampledefinitions based on the automation number.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>Int of the number of sampledefinitions.</returns>
        int CountSampleDefinitionsForAutomation(int automationNr);

        /// <summary>
        /// Sets the sampledefinitions for a selected automation (number).
        /// </summary>
        /// <param name="automationNr"></param>
        /// <param name="sampleDefinitions"></param>
        /// <param name="choices"></param>
        void SetSampleDefinitionsForAutomationNr(int automationNr, List<ISampleDefinition> sampleDefinitions, Dictionary<int, string> choices);

        /// <summary>
        /// This method returns all IMethod objects in this SampleDefinition object.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMethodExport> GetAllMethodsForAutomation(MACR_Automations automation);

        /// <summary>
        /// Returns the relevant piece of the barcode for a set automation (based on the selector).
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns>String of the relevant piece of the barcode</returns>
        string GetRelevantPieceOfBarcode(string barCode);

        /// <summary>
        /// Returns all Automations based on the relevant piece of a barcode (information).
        /// </summary>
        /// <param name="relavantBarcode"></param>
        /// <param name="testerSerialNr"></param>
        /// <returns>List of automations with a certain relevant piece of barcode</returns>
        List<MACR_Automations> GetAllAutomationsWithBarcode(string relavantBarcode, string testerSerialNr);

        /// <summary>
        /// Returns all Automations based on te given name of an automation.
        /// </summary>
        /// <param name="automationName"></param>
        /// <returns>List of automations with given name.</returns>
        List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName);

        /// <summary>
        /// Sees if automation name exists more then once (forex. to prevent multiple auotmations with the same name.)
        /// </summary>
        /// <param name="automation"></param>
        /// <returns>True if it exists more then once, else false</returns>
        bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation);

        /// <summary>
        /// Exports the selected automationscript to a certain file location.
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="automationScript"></param>
        /// <param name="importExportPreparer"></param>
        /// <param name="comment"></param>
        /// <param name="exportEmbeddedXmlInCData"></param>
        /// <returns>String with path of export location</returns>
        string ExportAutomation(string pathName, MACR_Automations automationScript, IPrepareByteArrayForImportExport importExportPreparer, string comment, bool exportEmbeddedXmlInCData = false);

        /// <summary>
        /// Imports an xml script into the program and re-uses the automation script.
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="importExportPreparer"></param>
        /// <param name="convertLeadframeLoadEntryToSetUseLeadframeEntries"></param>
        /// <param name="newAutomationName"></param>
        /// <returns>An automation script in a database object.</returns>
        MACR_Automations ImportAutomation(string pathName, IPrepareByteArrayForImportExport importExportPreparer, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName = null);

        /// <summary>
        /// Save any changes (to the database).
        /// </summary>
        void SavePendingChanges();

        /// <summary>
        /// Gets all the excluded testers for a certain list of automations.
        /// </summary>
        /// <param name="automations"></param>
        /// <returns>List of testers that are excluded for a certain list of automations.</returns>
        List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations);

        /// <summary>
        /// Saves or deletes all the excluded testers for a given list of testers (database is changed).
        /// </summary>
        /// <param name="testers"></param>
        /// <param name="automations"></param>
        void SaveExcludedTestersForAutomations(List<BaseContainsTesterSettingNr> testers, IList automations);

        /// <summary>
        /// Gets al the matrixlocation strings for a matrix of an automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>List of matrix location strings (baseframe, loadframe, unloadframe).</returns>
        List<string> GetMatrixLocationStringsForAutomation(int automationNr);

        /// <summary>
        /// This method inserts a new MACR_SampleDefinitions object.
        /// </summary>
        MACR_SampleDefinitions InsertSampleDefinition(int automationNr);

        /// <summary>
        /// Gets all the sampledefinitions for a specific automation(number).
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>List of sampledefinitions.</returns>
        List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr);

        /// <summary>
        /// Sets a specific sampledefinition (method).
        /// </summary>
        /// <param name="sampleDefinition"></param>
        /// <param name="pullMethod"></param>
        void SetEasyAutomationSampleDefinition(MACR_SampleDefinitions sampleDefinition, bool pullMethod);

        /// <summary>
        /// Checks if AutomationEntries exists for a certain automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>True if automationentries exist else: False.</returns>
        bool CheckIfAutomationEntriesExistForAutomation(int automationNr);

        /// <summary>
        /// Gets all the forms for a certain tester or a "none" form (if specefied).
        /// </summary>
        /// <param name="testerSerialNr"></param>
        /// <param name="includeNone"></param>
        /// <returns>A list of forms.</returns>
        List<FORM_Forms> GetAllForms(string testerSerialNr, bool includeNone);

        /// <summary>
        /// Deletion is only stored after SavePendingChanges.
        /// </summary>
        void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition);

        /// <summary>
        /// Gets a method from the database based on an automationnumber.
        /// </summary>
        /// <param name="methodNr"></param>
        /// <returns>Databaseobject of methods.</returns>
        METH_Methods GetMethodByNumber(int methodNr);

        /// <summary>
        /// Gets a method from the database based on an a method number.
        /// </summary>
        /// <param name="methodNr"></param>
        /// <returns>Method settings object.</returns>
        ISPCMethods GetSPCMethodByNumber(int methodNr);

        /// <summary>
        /// Copies the inputted method.
        /// </summary>
        /// <param name="methodToCopy"></param>
        /// <param name="automation"></param>
        /// <returns>A copy of the original method.</returns>
        ISPCMethods CopyMethod(ISPCMethods methodToCopy, bool automation);

        /// <summary>
        /// Gets the setting of a method based on db.object method.
        /// </summary>
        /// <param name="method"></param>
        /// <returns>Setting object.</returns>
        object GetMethodSetting(METH_Methods method);

        /// <summary>
        /// Gets the methods as an object (from a setting object input).
        /// </summary>
        /// <param name="methodSetting"></param>
        /// <returns>Method as object.</returns>
        ISPCMethods InsertMethodObject(object methodSetting);

        /// <summary>
        /// Deletes a method of the ISPCMethod object from the database.
        /// </summary>
        /// <param name="method"></param>
        void DeleteMethod(ISPCMethods method);

        /// <summary>
        /// Gets all the relevant settings of an automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <param name="lowSpeed"></param>
        /// <param name="maxSpeed"></param>
        /// <param name="automationName"></param>
        /// <param name="continious"></param>
        /// <param name="safeZHeight"></param>
        void GetAutomationSettingsFromDatabase(int automationNr, out Velocity lowSpeed, out Velocity maxSpeed,
            out string automationName, out bool continious, out double safeZHeight);

    }
}
