using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
    /// Class to handle all UI interactions for automation editor/viewer
    /// </summary>
    public class AutomationDataService : IAutomationDataService
    {
        /// <summary>
        /// Null until Initialize; most members dereference it without a check.
        /// </summary>
        private ITesterRepository _repository;

        /// <summary>
        /// Replaced on every Initialize; holds the known-name cache.
        /// </summary>
        private AutomationDataModel _model;

        private ISPCDataProviderSettings _dataProviderSettings;

        private ITester _tester;

        /// <summary>
        /// This method initializes the automation data service with general settings.
        /// </summary>
        public void Initialize(AutomationDataModel automationDataModel, ITesterRepository repository, ISPCDataProviderSettings dataProviderSettings, ITester tester)
        {

            _model = automationDataModel;
            _repository = repository;
            _dataProviderSettings = dataProviderSettings;
            _tester = tester;

            // Runs last so the model, settings and tester are set before the name cache is filled.
            LoadAutomations();
        }

        /// <summary>
        /// Returns all automation recipies of the database.
        /// </summary>
        /// <returns>List of AutomationRecipes</returns>
        public List<AutomationRecipe> GetAllAutomationRecipies()
        {
            // Null as argument asks for automations of all testers.
            List<MACR_Automations> automations = _repository.GetAllAutomations(null);

            // An empty database gives null rather than an empty list; callers must check for it.
            if ( automations.Count == 0 )
                return null;

            List<AutomationRecipe> automationRecipies = new List<AutomationRecipe>();
            foreach ( MACR_Automations automation in automations )
            {
                automationRecipies.Add(new AutomationRecipe
                {
                    Index = automation.MACR_AutomationNr, Name = automation.MACR_AutomationName, Barcode = automation.MACR_BarCode,
                    SelectionCriterium = _repository.GetRelevantPieceOfBarcode(automation.MACR_BarCode)
                });
            }

            // Distinct uses AutomationRecipe's own equality; without an override it compares
            // references and removes nothing.
            return automationRecipies.Distinct().ToList();
        }

        /// <summary>
        /// Retrieves an automation from the database, the default automation byte array.
        /// </summary>
        /// <returns>Byte array of automation.</returns>
        public byte[] GetAutomationBytes(int automationNumber)
        {
            // The null-conditional lets this run before Initialize and then return null.
            MACR_Automations automations = _repository?.TryGetAutomation(automationNumber);

            return automations?.MACR_Automation;
        }

        /// <summary>
        /// Retrieves an automation from the database, the default automation byte array.
        /// </summary>
        /// <param name="automationNumber"></param>
        /// <param name="lowSpeed"></param>
        /// <param name="maxSpeed"></param>
        /// <returns>Byte array of automation.</returns>
        public byte[] GetAutomationBytes(int automationNumber, out Velocity lowSpeed, out Velocity maxSpeed)
        {
            // Out parameters must be set on every path, including when the repository is null.
            lowSpeed = null;
            maxSpeed = null;

            MACR_Automations automations = _repository?.TryGetAutomation(automationNumber);

            // The repository takes maxSpeed before lowSpeed, the reverse of this method's
            // parameters; keep the order when editing.
            _repository?.GetAutomationSpeeds(automations, out maxSpeed, out lowSpeed);
            
            return automations?.MACR_Automation;
        }

        /// <summary>
        /// This method loads all the automations from either the database or from 
        /// the file system into this MachineEditor.
        /// </summary>
        public IEnumerable<MACR_Automations> LoadAutomations()
        {
            List<MACR_Automations> loadedAutomations = null;
            if ( _repository != null )
            {
                // Below Engineer level, or with no user, the list may be narrowed to this tester;
                // engineers always see every automation.
                if ( _dataProviderSettings.CurrentUser == null || _dataProviderSettings.CurrentUser.OperatorLevel < EnOperatorLevel.Engineer )
                {
                    if ( _dataProviderSettings.FilterOnTester )
                        loadedAutomations = _repository.GetAllAutomations(_tester?.SerialNumber);
                    else
                        loadedAutomations = _repository.GetAllAutomations(null);
                }
                else
                    loadedAutomations = _repository.GetAllAutomations(null);

                // Cleared only when a repository exists; with no repository the old names stay.
                _model.KnownAutomationNames.Clear();
                if ( loadedAutomations != null )
                {
                    foreach ( MACR_Automations automation in loadedAutomations )
                    {
                        // Add throws if the repository returns two rows with the same number.
                        _model.KnownAutomationNames.Add(automation.MACR_AutomationNr, automation.MACR_AutomationName);
                    }
                }
            }
            return loadedAutomations;
        }

        /// <summary>
        /// This method inserts a new MACR_Automations object.
        /// </summary>
        public MACR_Automations InsertAutomation()
        {
            MACR_Automations automation = _repository.InsertAutomation();

            // Add throws if the new number is already cached; AddOrUpdateKnownAutomationName does
            // not.
            _model.KnownAutomationNames.Add(automation.MACR_AutomationNr, automation.MACR_AutomationName);

            return automation;
        }

        /// <summary>
        /// Deletes the MACR_automations entry the database..
        /// </summary>
        public void DeleteAutomation(MACR_Automations automationToDelete)
        {
            _repository.DeleteAutomation(automationToDelete);

            // Remove on a missing key does nothing, so deleting an uncached automation is
            // harmless.
            _model.KnownAutomationNames.Remove(automationToDelete.MACR_AutomationNr);
        }

        /// <summary>
        /// Deletes all the MACR_Automations entries in the database..
        /// </summary>
        public void DeleteAllAutomations()
        {
            // The known-name cache is not cleared here.
            _repository.DeleteAllAutomations();
        }

        /// <summary>
        /// Adds a new automationname in the dictionary with knownAutomationNames with it's automationnumber as the index.
        /// </summary>
        /// <param name="automationNumber"></param>
        /// <param name="automationName"></param>
        public void AddOrUpdateKnownAutomationName(int automationNumber, string automationName)
        {
            // Keeps the dictionary free of duplicate-key errors: an existing number is updated in
            // place.
            if ( _model.KnownAutomationNames.ContainsKey(automationNumber) )
                _model.KnownAutomationNames[automationNumber] = automationName;
            else
                _model.KnownAutomationNames.Add(automationNumber, automationName);
        }

        /// <summary>
        /// This method returns the dictionary with the known automation names for the
        /// current MACS tester serial number.
        /// </summary>
        public Dictionary<int, string> GetKnownAutomationNames()
        {
            // The live dictionary, not a copy.
            return _model.KnownAutomationNames;
        }

        /// <summary>
        /// Returns the number of the automation based on the autormationname.
        /// </summary>
        /// <param name="automationName"></param>
        /// <returns>Number of automation.</returns>
        public int GetAutomationNumber(string automationName)
        {
            MACR_Automations automation = _repository.GetAutomationFromName(automationName);

            // -1 stands for "not found"; automation numbers are expected to be non-negative for
            // this to stay unambiguous.
            return automation?.MACR_AutomationNr ?? -1;
        }

        /// <summary>
        /// Counts the number of sampledefinitions based on the automation number.
        /// </summary>
        /// <param name="automationnr"></param>
        /// <returns>Int of the number of sampledefinitions.</returns>
        public int CountSampleDefinitionsForAutomation(int automationnr)
        {
            List<MACR_SampleDefinitions> sampledefinitions = _repository.GetSampleDefinitionsForAutomation(automationnr);
            if (sampledefinitions != null)
                return sampledefinitions.Count;
            return 0;
        }

        /// <summary>
        /// Sets the sampledefinitions for a selected automation (number).
        /// </summary>
        /// <param name="automationnr"></param>
        /// <param name="sampledefinitions"></param>
        /// <param name="choices"></param>
        public void SetSampleDefinitionForAutomationNr(int automationnr, List<ISampleDefinition> sampledefinitions, Dictionary<int, string> choices)
        {
            // An empty or null target list leaves choices untouched, since Clear is only reached
            // after this check.
            if (sampledefinitions == null || sampledefinitions.Count == 0)
                return;
            choices?.Clear();

            List<MACR_SampleDefinitions> samples = _repository.GetSampleDefinitionsForAutomation(automationnr);

            if (samples != null)
			{ 
				// Loops over the database rows but indexes the caller's list too, so the caller's
				// list must be at least as long; position i of both is taken to be the same
				// definition.
				for ( int i = 0; i < samples.Count; i++ )
				{
					MACR_SampleDefinitions definition = samples[i];
					ISampleDefinition sample = sampledefinitions[i];
					// Rows with no method are skipped: their sample is left as it was and no
					// choice is added for them.
					if (definition.MACR_MethodNr != null)
					{
						int methodnumber = (int)definition.MACR_MethodNr;
						// A method number that no longer exists is skipped like a row with no method.
						METH_Methods method = _repository.TryGetMethodByNumber(methodnumber, true);
						if (method == null)
							continue;

						IMethod machinemethod = _repository.GetMethodSettingFromMethodNr(method.METH_MethodNr);

						sample.DefinitionNr = definition.MACR_DefinitionNr;
						sample.Name = definition.MACR_DefinitionDescription;
						sample.Method = machinemethod;
						sample.FormNr = definition.MACR_FormNr;
						sample.DefaultResultCodeNr = method.METH_ResultcodeIndex;
						sample.FixedSampleSize = machinemethod.FixedSampleSize;
						sample.ForceRange = method.METH_SensorMaxForceRange;
						sample.SampleSize = machinemethod.SampleSize;

						// Add throws on a duplicate definition number.
						choices?.Add(sample.DefinitionNr, sample.Name);
					}
				}
			}
        }

        /// <summary>
        /// This method returns all IMethod objects in this SampleDefinition object.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IMethodExport> GetAllMethodsForAutomation(MACR_Automations automation)
        {
            // Null automation gives null, not an empty sequence.
            if ( automation?.MACR_AutomationNr == null )
                return null;
            // get list of IMethods, cast them to IMethodExport interface and return them
            List<IMethod> methods = _repository.GetAllMethodsOfAutomation(automation);
            // Filters rather than casts, so methods not implementing IMethodExport are dropped
            // silently.
            return methods?.OfType<IMethodExport>();
        }

        /// <summary>
        /// Returns the relevant piece of the barcode for a set automation (based on the selector).
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns>String of the relevant piece of the barcode</returns>
        public string GetRelevantPieceOfBarcode(string barCode)
        {
            return _repository.GetRelevantPieceOfBarcode(barCode);
        }

        /// <summary>
        /// Returns all Automations based on the relevant piece of a barcode (information).
        /// </summary>
        /// <param name="relavantBarcode"></param>
        /// <param name="testerSerialNr"></param>
        /// <returns>List of automations with a certain relevant piece of barcode</returns>
        public List<MACR_Automations> GetAllAutomationsWithBarcode(string relavantBarcode, string testerSerialNr)
        {
            return _repository.GetAllAutomationsWithBarcode(relavantBarcode, testerSerialNr);
        }

        /// <summary>
        /// Returns all Automations based on te given name of an automation.
        /// </summary>
        /// <param name="automationName"></param>
        /// <returns>List of automations with given name.</returns>
        public List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName)
        {
            return _repository.GetAllAutomationsWithAutomationName(automationName);
        }

        /// <summary>
        /// Sees if automation name exists more then once (forex. to prevent multiple auotmations with the same name.)
        /// </summary>
        /// <param name="automation"></param>
        /// <returns>True if it exists more then once, else false</returns>
        public bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation)
        {
            return _repository.CheckIfAutomationNameExistsMoreThenOnce(automation);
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
            return _repository.ExportAutomation(pathName, automationScript, importExportPreparer, comment, exportEmbeddedXmlInCData);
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
            // The last argument is always false from this service.
            return _repository.ImportAutomation(pathName, importExportPreparer, convertLeadframeLoadEntryToSetUseLeadframeEntries, newAutomationName, false);
        }
        
        /// <summary>
        /// Save any changes (to the database).
        /// </summary>
        public void SavePendingChanges()
        {
            _repository.SavePendingChanges();
        }

        /// <summary>
        /// Gets all the excluded testers for a certain list of automations.
        /// </summary>
        /// <param name="automations"></param>
        /// <returns>List of testers that are excluded for a certain list of automations.</returns>
        public List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations)
        {
            return _repository.ExcludedTestersforAutomations(automations);
        }

        /// <summary>
        /// Saves or deletes all the excluded testers for a given list of testers (database is changed).
        /// </summary>
        /// <param name="testers"></param>
        /// <param name="automations"></param>
        public void SaveExcludedTestersForAutomations(List<BaseContainsTesterSettingNr> testers, IList automations)
        {
            _repository.SaveExcludedTestersForAutomations(testers, automations);
        }

        /// <summary>
        /// Gets al the matrixlocation strings for a matrix of an automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>List of matrix location strings (baseframe, loadframe, unloadframe).</returns>
        public List<string> GetMatrixLocationStringsForAutomation(int automationNr)
        {
            return _repository.GetMatrixLocationStringForAutomation(automationNr);
        }

        /// <summary>
        /// This method inserts a new MACR_SampleDefinitions object.
        /// </summary>
        public MACR_SampleDefinitions InsertSampleDefinition(int automationNr)
        {
            return _repository.InsertSampleDefinition(automationNr);
        }

        /// <summary>
        /// Gets all the sampledefinitions for a specific automation(number).
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>List of sampledefinitions.</returns>
        public List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr)
        {
            return _repository.GetSampleDefinitionsForAutomation(automationNr);
        }

        /// <summary>
        /// Checks if AutomationEntries exists for a certain automation.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>True if automationentries exist else: False.</returns>
        public bool CheckIfAutomationEntriesExistForAutomation(int automationNr)
        {
            return _repository.CheckIfAutomationEntriesExistForAutomation(automationNr);
        }

        /// <summary>
        /// Sets a specific sampledefinition (method).
        /// </summary>
        /// <param name="sampleDefinition"></param>
        /// <param name="pullMethod"></param>
        public void SetEasyAutomationSampleDefinition(MACR_SampleDefinitions sampleDefinition, bool pullMethod)
        {
            // Template is the first method whose lowercase name starts with "default pull" or
            // "default shear"; ToLower throws if any earlier name is null.
            METH_Methods templateSettings = _repository.GetAllMethods (false, null).FirstOrDefault(m => m.METH_MethodName.ToLower().StartsWith("default " + (pullMethod ? "pull" : "shear")));
            if (templateSettings?.METH_MethodNr == null)
                return;

            IMethod templateMethod = _repository.GetMethodSettingFromMethodNr((int)templateSettings.METH_MethodNr);
            // Checked after the template lookup, so a null definition still costs one repository
            // query but nothing is copied.
            if (sampleDefinition?.MACR_AutomationNr == null)
                return;

            // The copy is made with an empty string as the last argument.
            METH_Methods copiedMethod = _repository.CopyMethod(templateSettings, templateMethod, "");
            if (copiedMethod?.METH_MethodNr == null)
                return;

            // Marks the copy as an automation method before the save, so it is stored with that
            // flag.
            copiedMethod.METH_AutomationMethods = true;

            // Saves the copied method before the definition is pointed at it; the definition row
            // itself is left unsaved.
            SavePendingChanges();
            
            // write to the sampledefinition
            sampleDefinition.MACR_MethodNr = copiedMethod.METH_MethodNr;
            sampleDefinition.MACR_DefinitionDescription = copiedMethod.METH_MethodName;
        }

        /// <summary>
        /// Gets all the forms for a certain tester or a "none" form (if specefied).
        /// </summary>
        /// <param name="testerSerialNr"></param>
        /// <param name="includeNone"></param>
        /// <returns>A list of forms.</returns>
        public List<FORM_Forms> GetAllForms(string testerSerialNr, bool includeNone)
        {
            List<FORM_Forms> forms = _repository.GetAllForms(testerSerialNr);

            // Without includeNone the repository result is returned as is, possibly null.
            if (includeNone)
            {
                if (forms == null)
                    forms = new List<FORM_Forms>();

                // Position 0 keeps the none form at the top of any list shown to the user.
                forms.Insert(0, _repository.GetNoneForm());
            }

            return forms;
        }

        public void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition)
        {
            _repository.DeleteSampleDefinition(sampleDefinition);
        }

        /// <summary>
        /// Gets a method from the database based on an a method number.
        /// </summary>
        /// <param name="methodNr"></param>
        /// <returns>Method settings object.</returns>
        public ISPCMethods GetSPCMethodByNumber(int methodNr)
        {
            return _repository.GetSPCMethodByNumber(methodNr);
        }

        /// <summary>
        /// Gets a method from the database based on an automationnumber.
        /// </summary>
        /// <param name="methodNr"></param>
        /// <returns>Databaseobject of methods.</returns>
        public METH_Methods GetMethodByNumber(int methodNr)
        {
            return _repository.TryGetMethodByNumber(methodNr, true);
        }

        /// <summary>
        /// Copies the inputted method.
        /// </summary>
        /// <param name="methodToCopy"></param>
        /// <param name="automation"></param>
        /// <returns>A copy of the original method.</returns>
        public ISPCMethods CopyMethod(ISPCMethods methodToCopy, bool automation)
        {
            return _repository.CopyMethod(methodToCopy, automation);
        }

        /// <summary>
        /// Gets the setting of a method based on db.object method.
        /// </summary>
        /// <param name="method"></param>
        /// <returns>Setting object.</returns>
        public object GetMethodSetting(METH_Methods method)
        {
            // Throws on a null method.
            int methodNr = method.METH_MethodNr;
            return _repository.GetMethodSettingFromMethodNr(methodNr);
        }

        /// <summary>
        /// Gets the methods as an object (from a setting object input).
        /// </summary>
        /// <param name="methodSetting"></param>
        /// <returns>Method as object.</returns>
        public ISPCMethods InsertMethodObject(object methodSetting)
        {
            return _repository.InsertMethodObject(methodSetting);
        }

        /// <summary>
        /// Deletes a method of the ISPCMethod object from the database.
        /// </summary>
        /// <param name="method"></param>
        public void DeleteMethod(ISPCMethods method)
        {
            _repository.DeleteObject(method);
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
        public void GetAutomationSettingsFromDatabase(int automationNr, out Velocity lowSpeed, out Velocity maxSpeed, out string automationName, out bool continious,
            out double safeZHeight)
        {
            // Defaults returned when the automation number is not found.
            lowSpeed = null;
            maxSpeed = null;
            automationName = null;
            continious = false;
            safeZHeight = 0;

            MACR_Automations automation = _repository.TryGetAutomation(automationNr);
            if (automation != null)
            {
                MACR_Automations automationScript = automation;
                // maxSpeed before lowSpeed, matching the repository's parameter order.
                _repository.GetAutomationSpeeds(automationScript, out maxSpeed, out lowSpeed);
                continious = automationScript.MACR_Continuous;
                automationName = automationScript.MACR_AutomationName;
                // Reads MACR_SaveZHeight into safeZHeight; the column name is used as it stands.
                safeZHeight = automationScript.MACR_SaveZHeight;
            }
        }

        
    }
}
