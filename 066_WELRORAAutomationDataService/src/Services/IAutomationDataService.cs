/*
 * Declares the automation recipe operations over the SPC database entities. They cover loading,
 * inserting and deleting automations and their sample definitions, looking up and copying methods,
 * forms, excluded testers, known automation names, searches by barcode and by name, and import and
 * export to files. Most members take or return SPC database entity types such as MACR_Automations
 * and METH_Methods directly, and several return values through out parameters.
 */
using System.Collections;
using System.Collections.Generic;
using WELRORA.AutomationDataService.Models;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using IMethod = WELRORA.CondorSigma.IMethod;
using MACR_Automations = WELRORA.SPCDatabase.MACR_Automations;
using MACR_SampleDefinitions = WELRORA.SPCDatabase.MACR_SampleDefinitions;
using METH_Methods = WELRORA.SPCDatabase.METH_Methods;
using FORM_Forms = WELRORA.SPCDatabase.FORM_Forms;

namespace WELRORA.AutomationDataService.Services
{
    /// <summary>
    /// The automation (recipe) data the service UI works with: automations, their sample
    /// definitions and methods, forms, excluded testers, import and export, held in the SPC
    /// database through the tester repository.
    /// </summary>
    public interface IAutomationDataService
    {
        void Initialize(AutomationDataModel automationDataModel, ITesterRepository repository, ISPCDataProviderSettings dataProviderSettings, ITester tester);
        List<AutomationRecipe> GetAllAutomationRecipies();
        byte[] GetAutomationBytes(int automationNumber);
        /// <summary>
        /// This overload also returns the automation's low and maximum speeds through out
        /// parameters.
        /// </summary>
        byte[] GetAutomationBytes(int automationNumber, out Velocity lowSpeed, out Velocity maxSpeed);
        IEnumerable<MACR_Automations> LoadAutomations();
        MACR_Automations InsertAutomation();
        void DeleteAutomation(MACR_Automations automationToDelete);
        void DeleteAllAutomations();
        /// <summary>
        /// GetKnownAutomationNames returns the names as a dictionary keyed by automation number,
        /// and GetAutomationNumber takes a name and returns a number.
        /// </summary>
        void AddOrUpdateKnownAutomationName(int automationNumber, string automationName);
        Dictionary<int, string> GetKnownAutomationNames();
        int GetAutomationNumber(string automationName);
        int CountSampleDefinitionsForAutomation(int automationnr);
        void SetSampleDefinitionForAutomationNr(int automationnr, List<ISampleDefinition> sampledefinitions, Dictionary<int, string> choices);
        IEnumerable<IMethodExport> GetAllMethodsForAutomation(MACR_Automations automation);
        string GetRelevantPieceOfBarcode(string barCode);
        /// <summary>
        /// Takes a relavantBarcode string, the type that GetRelevantPieceOfBarcode returns,
        /// together with a tester serial number.
        /// </summary>
        List<MACR_Automations> GetAllAutomationsWithBarcode(string relavantBarcode, string testerSerialNr);
        List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName);
        bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation);
        /// <summary>
        /// Export returns a string and, when exportEmbeddedXmlInCData is true, can embed the XML in
        /// a CData section. Import uses the same IPrepareByteArrayForImportExport type and takes an
        /// optional new name that defaults to null.
        /// </summary>
        string ExportAutomation(string pathName, MACR_Automations automationScript, IPrepareByteArrayForImportExport importExportPreparer, string comment, bool exportEmbeddedXmlInCData = false);
        MACR_Automations ImportAutomation(string pathName, IPrepareByteArrayForImportExport importExportPreparer, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName = null);
        void SavePendingChanges();
        /// <summary>
        /// Both excluded-tester members take the automations as a non-generic IList.
        /// </summary>
        List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations);
        void SaveExcludedTestersForAutomations(List<BaseContainsTesterSettingNr> testers, IList automations);
        List<string> GetMatrixLocationStringsForAutomation(int automationNr);
        MACR_SampleDefinitions InsertSampleDefinition(int automationNr);
        List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr);
        bool CheckIfAutomationEntriesExistForAutomation(int automationNr);
        void SetEasyAutomationSampleDefinition(MACR_SampleDefinitions sampleDefinition, bool pullMethod);
        List<FORM_Forms> GetAllForms(string testerSerialNr, bool includeNone);
        void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition);
        /// <summary>
        /// There are two lookups by method number: one returns the ISPCMethods interface and the
        /// other returns the METH_Methods entity.
        /// </summary>
        ISPCMethods GetSPCMethodByNumber(int methodNr);
        METH_Methods GetMethodByNumber(int methodNr);
        ISPCMethods CopyMethod(ISPCMethods methodToCopy, bool automation);
        /// <summary>
        /// The method setting travels as object: GetMethodSetting returns it and InsertMethodObject
        /// takes it back.
        /// </summary>
        object GetMethodSetting(METH_Methods method);
        ISPCMethods InsertMethodObject(object methodSetting);
        void DeleteMethod(ISPCMethods method);
        void GetAutomationSettingsFromDatabase(int automationNr, out Velocity lowSpeed, out Velocity maxSpeed, out string automationName, out bool continious, out double safeZHeight);
    }
}
