/*
 * Exports an automation record together with its sample definitions and referenced methods through
 * an AutomationHelper, and imports such a file back into the database. On import, one existing
 * automation of the same name is overwritten when the caller asks for that; otherwise a new,
 * uniquely named record is created, and the legacy entry, pattern and fiducial rows carried in the
 * file are attached to it. Sample definitions and their methods are then inserted or updated under
 * the target automation number. Database work in the import and export paths runs under the shared
 * syncObject lock and saves after each step. The file also resolves automations by name or
 * barcode, writes trace lines, and has menu handlers that seed or remove users and methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WELRORA.CondorSigma {

///<summary>
///** the DataRepository class handles all the data used in the application
///
///* data repository:
///Contains code for interfacing with the backend and its surroundings
///</summary>
public partial class DataRepository : IDataRepository, WELRORA.SharedClasses.ISPCDataProviderInterface, WELRORA.SigmaInterfaces.ISupportsGetOverView, WELRORA.SigmaInterfaces.ILookupResultCodesService, System.IDisposable, System.ComponentModel.INotifyPropertyChanged
{

    /// <summary>
    /// Static switch whose level comes from the application configuration under
    /// "logDatabaseActivity"; the private import and export paths call LogSend only when it is at
    /// Verbose.
    /// </summary>
    private static System.Diagnostics.TraceSwitch tsDatabaseActivity = new System.Diagnostics.TraceSwitch("logDatabaseActivity","");
    public string ExportAutomation(string pathName, WELRORA.SPCDatabase.MACR_Automations automationScript, string comment, bool exportEmbeddedXmlInCData = false) {
        // Traces the calling function and arguments; automationScript is dereferenced here, so it
        // must not be null.
        System.Diagnostics.Trace.WriteLine(string.Format("{0}('{1}', '{2}', '{3}')", WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction(), pathName, automationScript.MACR_AutomationName, comment));

        // The stored blob is saved so the record can be put back exactly as it was once the export
        // ends.
        byte[] oldAutomationContent = automationScript.MACR_Automation;
        string exportName = string.Empty;
        try {
            // The blob is swapped for a prepared copy only while exporting, with no leadframe
            // conversion; the finally block restores it even when Export throws, so the caller's
            // record is never left holding the export form.
            automationScript.MACR_Automation = AutomationModel.Entries.Automation.PrepareByteArrayForImportExport(oldAutomationContent, GetTester(), false);
            // Collects the record's sample definitions and methods into a helper; the prepared
            // record is then assigned to it again before writing.
            AutomationHelper ah = ExportAutomation(automationScript);
            ah.AutomationScript = automationScript;
            // Writes the helper to pathName with the comment and the fiducial directory, and
            // returns the name Export produced.
            exportName = ah.Export(pathName, comment, machineParameters.FiducialDir, exportEmbeddedXmlInCData);
        }
        finally {
            automationScript.MACR_Automation = oldAutomationContent;
        }
        return exportName;
    }
    public WELRORA.SPCDatabase.MACR_Automations ImportAutomation(string pathName, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName = null, bool checkIfNameExists = false) {
        // The extension test is an exact, case-sensitive string match, so only a lower-case
        // ".base64" path is decoded first.
        if (System.IO.Path.GetExtension(pathName) == ".base64") {
            string base64File = pathName;

            // For example "recipe.base64" is decoded and written as "recipe.autom" beside it,
            // overwriting any file of that name, and the import then reads that binary file.
            string binFile = System.IO.Path.ChangeExtension(pathName, ".autom");
            byte[] fileInBytes = System.Convert.FromBase64String(System.IO.File.ReadAllText(base64File));
            System.IO.File.WriteAllBytes(binFile, fileInBytes);
            pathName = binFile;
        }
        AutomationHelper ah = AutomationHelper.Import(pathName);
        // A new database-backed model-services object is passed for each import; it is used only
        // if legacy rows have to be converted into a blob.
        ImportAutomation(ah, convertLeadframeLoadEntryToSetUseLeadframeEntries, newAutomationName, checkIfNameExists, new WELRORA.CondorSigma.Database.AutomationModelServicesForDatabase());
        // Saves anything the private import left pending.
        SavePendingChanges();
        // If the file held no automation this returns null; on the overwrite path it is the object
        // read from the file, not the database record that was updated.
        return ah.AutomationScript;
    }
    #region private functions for DataRepository
    private AutomationHelper ExportAutomation(WELRORA.SPCDatabase.MACR_Automations automationScript) {
        // Null-conditional plus the false default means a missing switch simply disables the
        // trace.
        if (tsDatabaseActivity?.TraceVerbose ?? false) {
            LogSend(WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction());
        }

        // All reads for one export happen under the shared lock so the automation, definitions and
        // methods are taken together.
        lock (syncObject) {
            //Aquire automation
            int automationNr = automationScript.MACR_AutomationNr;
            AutomationHelper newAutomation = new AutomationHelper { AutomationScript = automationScript };

            //Aquire sampledefinitions
            var sampleDefinitions = GetSampleDefinitionsForAutomation(automationNr);
            // sampleDefinitions == null, when the database is empty
            if (sampleDefinitions != null) {
                // A copy of the definitions is stored, so later changes to the returned collection
                // do not reach the helper.
                newAutomation.SampleDefinitions = new System.Collections.Generic.List<WELRORA.SPCDatabase.MACR_SampleDefinitions>(sampleDefinitions);
            }

            //Aquire methods
            if (sampleDefinitions != null) {
                var methodsList = new System.Collections.Generic.List<WELRORA.SPCDatabase.METH_Methods>();
                foreach (WELRORA.SPCDatabase.MACR_SampleDefinitions sampledefinition in sampleDefinitions) {
                    try {
                        // Definitions without a method number contribute no method.
                        if (sampledefinition.MACR_MethodNr != null) {
                            WELRORA.SPCDatabase.METH_Methods meth = GetMethodByNumber((int)sampledefinition.MACR_MethodNr);
                            methodsList.Add(meth);
                        }
                    }
                    catch (CollectedDatabaseFunctionsException exception) when (exception.ErrorNumber == (int)CollectedDatabaseFunctionsException.EN.ResourceNotFound) {
                        WELRORA.UtilsManaged.Utils.ReportError(new ExportAutomationException($"Error while exporting '{automationScript.MACR_AutomationName}'", exception) { ShowInMessageBox = true });
                    }
                    catch (System.Exception exception) {
                        // Any other failure aborts the export, wrapped with the automation name.
                        throw new ExportAutomationException($"Export automation \"{automationScript.MACR_AutomationName}\" failed", exception) { ShowInMessageBox = true };
                    }
                }
                // AssociatedMethods is only assigned when at least one method was found; otherwise
                // it keeps whatever the helper starts with.
                if (methodsList.Count > 0)
                    newAutomation.AssociatedMethods = methodsList;
            }
            return newAutomation;
        }
    }

    // if automation already exists, a new name is generated
    public string MakeAutomationNameUnique(string automationName) {
        string uniqueAutomationName = automationName;
        // A name already used at least once gets the next automation number as a prefix: if "Line
        // A" exists and the latest number is 41, the result is "42 Line A".
        if (GetNumberOfOccurrencesInAutomationTable(automationName) > 0) {
            uniqueAutomationName = string.Format("{1} {0}", automationName, 1 + GetLatestAutomationNr());
        }

        //AutomationName field has MaxLength = 50, so cut off automationname if longer
        if (uniqueAutomationName.Length > 50) {
            automationName = uniqueAutomationName.Substring(0, 50);
            return automationName;
        }

        return uniqueAutomationName;
    }


    //----------------------------------
    private void ImportAutomation(AutomationHelper automationHelper, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName, bool checkIfNameExists, WELRORA.SharedClasses.IAutomationModelServices automationModelServices)
    {
		// Same Verbose-gated trace as the export path.
		if (tsDatabaseActivity?.TraceVerbose ?? false) {
			LogSend(WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction());
		}

        // An empty helper or one without an automation makes the import a no-op.
        if ( null == automationHelper?.AutomationScript)
            return;

        lock (syncObject)
        {
            WELRORA.SPCDatabase.MACR_Automations oldAutomationScript = automationHelper.AutomationScript;
            // This variable ends up holding the number of the target record in both branches and
            // is what sample definitions are attached to.
            int oldAutomationNr = automationHelper.AutomationScript.MACR_AutomationNr;

            // The override name, when given, is the one looked up and later used; otherwise the
            // name stored in the file.
            var automationByName = GetAllAutomationsWithAutomationName(newAutomationName ?? oldAutomationScript.MACR_AutomationName);
            WELRORA.SPCDatabase.MACR_Automations newAutomationScript;
            // Overwriting happens only when the caller asks for it and exactly one record has the
            // name; zero or several matches fall through to creating a new record.
            if (checkIfNameExists && automationByName != null && automationByName.Count == 1 && (newAutomationScript = automationByName.FirstOrDefault()) != null)
            {
                // The existing record keeps its own name and number; legacy entry, pattern and
                // fiducial rows from the file are not imported on this path.
                CopyAllAutomationFieldValuesExceptAutomationName(automationHelper.AutomationScript, newAutomationScript, convertLeadframeLoadEntryToSetUseLeadframeEntries);
                SavePendingChanges();
                oldAutomationNr = newAutomationScript.MACR_AutomationNr;
            } else {
                newAutomationScript = new WELRORA.SPCDatabase.MACR_Automations();
                string automationName = newAutomationName ?? oldAutomationScript.MACR_AutomationName;
                // this can happen if import and export name are different
                newAutomationScript.MACR_AutomationName = MakeAutomationNameUnique(automationName);
                CopyAllAutomationFieldValuesExceptAutomationName(automationHelper.AutomationScript, newAutomationScript, convertLeadframeLoadEntryToSetUseLeadframeEntries);
                // The record must be added and saved before its number is read, because the rows
                // imported next are stamped with that number.
                _dataContext.AddObject("MACR_Automations", newAutomationScript);
                SavePendingChanges();
                oldAutomationNr = newAutomationScript.MACR_AutomationNr;

                // Entries go first, then patterns before pattern entries and fiducials before
                // fiducial entries, each stamped with the new automation number.
                Compatibility511importAutomationEntries(automationHelper, oldAutomationNr);

                Compatibility511importPatterns(automationHelper, oldAutomationNr);
                Compatibility511importPatternEntries(automationHelper, oldAutomationNr);
                Compatibility511importFiducials(automationHelper, oldAutomationNr);
                Compatibility511importFiducialEntries(automationHelper, oldAutomationNr);

                // From here on the helper points at the new database record, which is what the
                // public import returns.
                automationHelper.AutomationScript = newAutomationScript;

                // A file carrying only legacy rows and no blob is converted into a blob; if the
                // blob exists or there are no entries, nothing is converted.
                if (newAutomationScript.MACR_Automation == null && CheckIfAutomationEntriesExistForAutomation(newAutomationScript.MACR_AutomationNr))
                {
                    try
                    {
                        WELRORA.CondorSigma.Database.ConvertAutomationFromDatabase.ConvertAutomation(newAutomationScript, this, automationModelServices);
                    }
                    catch (AutomationConversionException exc)
                    {
                        // Conversion failures are handled without rethrowing, so the record and
                        // its rows stay imported even if no blob was built.
                        WELRORA.UtilsManaged.Utils.HandleException(exc, false);
                    }
                }

                SavePendingChanges();
            }

            // Sample definitions are imported for both the overwritten and the new record.
            ImportSampleDefinitions(automationHelper, oldAutomationNr);
        }
    }

    private void CopyAllAutomationFieldValuesExceptAutomationName(WELRORA.SPCDatabase.MACR_Automations automationSource, WELRORA.SPCDatabase.MACR_Automations automationTarget, bool convertLeadframeLoadEntryToSetUseLeadframeEntries)
    {
        // Every copied field except the name, so the target keeps the unique or existing name
        // chosen by the caller.
        automationTarget.MACR_ApplicationName = automationSource.MACR_ApplicationName;
        automationTarget.MACR_Automationremark = automationSource.MACR_Automationremark;
        automationTarget.MACR_BarCode = automationSource.MACR_BarCode;
        automationTarget.MACR_Continuous = automationSource.MACR_Continuous;
        automationTarget.MACR_LowSpeed = automationSource.MACR_LowSpeed;
        automationTarget.MACR_MaxSpeed = automationSource.MACR_MaxSpeed;
        automationTarget.MACR_SaveZHeight = automationSource.MACR_SaveZHeight;
        automationTarget.MACR_RunAutomationParameters = automationSource.MACR_RunAutomationParameters;

        // recomputing to be sure that calibration of testing head z-axis match this sigma
        automationTarget.MACR_Automation = AutomationModel.Entries.Automation.PrepareByteArrayForImportExport(automationSource.MACR_Automation, GetTester(), convertLeadframeLoadEntryToSetUseLeadframeEntries);
    }

    private void ImportSampleDefinitions(AutomationHelper automationHelper, int automationNumber)
    {
        var sampleDefinitions = automationHelper.SampleDefinitions;
        // A file without sample definitions leaves the target's definitions untouched.
        if (sampleDefinitions != null) {
            var associatedMethods = automationHelper.AssociatedMethods;
            foreach (var sampleDefinition in sampleDefinitions) {
                // Definitions are matched by definition number within the target automation; a
                // match is updated, anything else is inserted.
                var existingSampleDefinition = TryGetSampleDefinition(automationNumber, sampleDefinition.DefinitionNr);
                if (existingSampleDefinition == null) {
                    InsertSampleDefinitionForImport(sampleDefinition, automationNumber, associatedMethods);
                }
                else {
                    UpdateSampleDefinitionForImport(sampleDefinition, existingSampleDefinition, associatedMethods);
                }
            }
        }
    }

    private void InsertSampleDefinitionForImport(WELRORA.SPCDatabase.MACR_SampleDefinitions sampleDefinition, int automationNumber, System.Collections.Generic.List<WELRORA.SPCDatabase.METH_Methods> associatedMethods)
    {
        // If no definition is created, the only remaining step is the final save.
        var newSampleDefinition = InsertSampleDefinition(automationNumber, sampleDefinition.DefinitionNr);
        if (newSampleDefinition != null) {
            newSampleDefinition.MACR_DefinitionDescription = sampleDefinition.MACR_DefinitionDescription;

            // The method is looked up in the exported method list, not in the database, because
            // method numbers from another machine need not exist here.
            if (associatedMethods != null && sampleDefinition.MACR_MethodNr != null) {
                var meth = GetMethodByNumber(associatedMethods, (int)sampleDefinition.MACR_MethodNr);
                if (meth != null) {
                    IMethod methodSettings = GetMethodSetting(meth);
                    WELRORA.SPCDatabase.METH_Methods newMethod = CopyMethod(meth, methodSettings, string.Empty); // string.Empty instead of null avoids Exception "String cannot have zero length"
                    // The copy is flagged as an automation method and saved so its new number
                    // exists before the definition points at it.
                    newMethod.METH_AutomationMethods = true;
                    SavePendingChanges();
                    newSampleDefinition.MACR_MethodNr = newMethod.METH_MethodNr;
                }
            }
            // A form number that does not exist in this database is cleared rather than kept as a
            // dangling reference.
            if (sampleDefinition.MACR_FormNr != null) {
                newSampleDefinition.MACR_FormNr = sampleDefinition.MACR_FormNr;

                // if forms referenced but missing in SPC database
                if (TryGetFormNr((int)sampleDefinition.MACR_FormNr) == null)
                    newSampleDefinition.MACR_FormNr = null;

            }
        }
        SavePendingChanges();
    }

    private void UpdateSampleDefinitionForImport(WELRORA.SPCDatabase.MACR_SampleDefinitions sampleDefinitionSource, WELRORA.SPCDatabase.MACR_SampleDefinitions sampleDefinitionTarget, System.Collections.Generic.List<WELRORA.SPCDatabase.METH_Methods> associatedMethods)
    {
        // Method and form numbers are first copied as they are; unlike insert, the form number is
        // not checked against this database.
        sampleDefinitionTarget.MACR_MethodNr = sampleDefinitionSource.MACR_MethodNr;
        sampleDefinitionTarget.MACR_FormNr = sampleDefinitionSource.MACR_FormNr;
        sampleDefinitionTarget.MACR_DefinitionDescription = sampleDefinitionSource.MACR_DefinitionDescription;

        if (associatedMethods != null && sampleDefinitionSource.MACR_MethodNr != null) {
            // Only the first exported method with the definition's method number is used.
            foreach (var m in associatedMethods.Where(x => x.METH_MethodNr == sampleDefinitionSource.MACR_MethodNr).Take(1)) {
                WELRORA.SPCDatabase.METH_Methods existingMethod = TryGetMethodByNumber(m.METH_MethodNr, supressException:true);
                // A local method is reused only if it exists, is flagged as an automation method
                // and has the same name; otherwise a flagged copy is made and the definition is
                // pointed at it.
                if (existingMethod == null || !existingMethod.METH_AutomationMethods || existingMethod.METH_MethodName != m.METH_MethodName) {
                    IMethod methodSetting = GetMethodSetting(m);

                    WELRORA.SPCDatabase.METH_Methods newMethod = CopyMethod(m, methodSetting, string.Empty); // string.Empty instead of null avoids Exception "String cannot have zero length"
                    newMethod.METH_AutomationMethods = true;
                    SavePendingChanges();
                    sampleDefinitionTarget.MACR_MethodNr = newMethod.METH_MethodNr;
                }
                else {
                    // The matching local method has its settings overwritten from the file, while
                    // its number and name are kept, so other definitions using it see the new
                    // values too.
                    existingMethod.METH_MethodObject = m.METH_MethodObject;
                    existingMethod.METH_MethodOrderNr = m.METH_MethodOrderNr;
                    existingMethod.METH_MethodType = m.METH_MethodType;
                    existingMethod.METH_ModificationDate = m.METH_ModificationDate;
                    existingMethod.METH_ModificationTime = m.METH_ModificationTime;
                    existingMethod.METH_Destructive = m.METH_Destructive;
                    existingMethod.METH_FormNr = m.METH_FormNr;
                    existingMethod.METH_AutoResultcode = m.METH_AutoResultcode;
                    existingMethod.METH_ResultcodeGroupNr = m.METH_ResultcodeGroupNr;
                    existingMethod.METH_ResultcodeIndex = m.METH_ResultcodeIndex;
                    existingMethod.METH_SensorMaxForceRange = m.METH_SensorMaxForceRange;
                    SavePendingChanges();
                }
            }
        }
        SavePendingChanges();
    }

    private void Compatibility511importAutomationEntries(AutomationHelper automationHelper, int automationNumber)
    {
        // Each row is stamped with the target number, added and saved one at a time; a null list
        // imports nothing.
        var autoEntries = automationHelper.AutomationEntries;
        if (autoEntries != null) {
            foreach (var autoEntry in autoEntries)
            {
                autoEntry.MACR_AutomationNr = automationNumber;
                _dataContext.AddObject("MACR_AutomationEntries", autoEntry);
                SavePendingChanges();
            }
            SavePendingChanges();
        }
    }

    /// <summary>
    /// Fiducials are added before their entries, which refer to them.
    /// </summary>
    private void Compatibility511importFiducials(AutomationHelper automationHelper, int automationNumber)
    {
        var fiducials = automationHelper.Fiducials;
        if (fiducials != null) {
            foreach (var fid in fiducials)
            {
                // Each fiducial is bound to the target automation and saved individually before
                // the entries that refer to it are imported.
                fid.MACR_AutomationNr = automationNumber;
                _dataContext.AddObject("MACR_Fiducial", fid);
                SavePendingChanges();
            }
            SavePendingChanges();
        }
    }

    private void Compatibility511importFiducialEntries(AutomationHelper automationHelper, int automationNumber)
    {
        var fidEntries = automationHelper.FiducialEntries;
        if (fidEntries != null) {
            foreach (var fidEntry in fidEntries)
            {
                // Entries are stamped, added and saved one by one, after the fiducials they point
                // to exist.
                fidEntry.MACR_AutomationNr = automationNumber;
                _dataContext.AddObject("MACR_FiducialEntries", fidEntry);
                SavePendingChanges();
            }
            SavePendingChanges();
        }
    }

    private void Compatibility511importPatternEntries(AutomationHelper automationHelper, int automationNumber)
    {
        var patternEntries = automationHelper.PatternEntries;
        if (patternEntries != null) {
            foreach (var patEntry in patternEntries)
            {
                // Pattern entries are imported after patterns, each saved as it is added.
                patEntry.MACR_AutomationNr = automationNumber;
                _dataContext.AddObject("MACR_PatternEntries", patEntry);
                SavePendingChanges();
            }
            SavePendingChanges();
        }
    }

    private void Compatibility511importPatterns(AutomationHelper automationHelper, int automationNumber)
    {
        var patterns = automationHelper.Patterns;
        if (patterns != null) {
            foreach (var pat in patterns)
            {
                // Patterns are stamped with the target automation number and keep the pattern
                // number they had in the file.
                pat.MACR_AutomationNr = automationNumber;
                pat.MACR_PatternNr = pat.MACR_PatternNr;
                _dataContext.AddObject("MACR_Patterns", pat);
                SavePendingChanges();
            }
            SavePendingChanges();
        }
    }

    private static WELRORA.SPCDatabase.METH_Methods GetMethodByNumber(System.Collections.Generic.IEnumerable<WELRORA.SPCDatabase.METH_Methods> methods, int methodNr)
    {
        // Linear search returning the first method with the number, or null when none matches.
        foreach (WELRORA.SPCDatabase.METH_Methods meth in methods) {
            if (meth.METH_MethodNr == methodNr)
                return meth;
        }
        return null;
    }
    #endregion

    #region functions
    /// <summary>
    /// Shared form instance with number 0 and the localized none text; one object serves every
    /// request.
    /// </summary>
    static WELRORA.SharedClasses.ISPCForms FlyWeightNoneForm { get; } =
        new WELRORA.SPCDatabase.FORM_Forms
        {
            FORM_FormNr = 0,
            FORM_Name = WELRORA.CondorSigma.Resources.DatabaseNone,
            FORM_Description = string.Empty
        };
    #endregion

    #region private variables
    /// <summary>
    /// Shared result code group with number 0 and the localized none text, reused rather than
    /// created each time.
    /// </summary>
    private static WELRORA.SPCDatabase.RCGR_ResultcodeGroups NoneResultcodeGroupFlyWeight
            = new WELRORA.SPCDatabase.RCGR_ResultcodeGroups
            {
                RCGR_ResultcodeGroupNr = 0,
                RCGR_ResultcodeGroupDescription = WELRORA.CondorSigma.Resources.DatabaseNone
            };
    #endregion

    #region trace handling
    protected void LogSend(string msg)
    {
        // Line format is timestamp, " > ", the runtime type name, a dot and the message; GetType
        // makes a derived class report its own name.
        System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " > " + this.GetType().Name + "." + msg);
    }
    protected void LogReceive(string msg)
    {
        // Same format as LogSend but with a " < " marker.
        System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " < " + this.GetType().Name + "." + msg);
    }
    #endregion

    private void miGenerateResultCodeImages_Click(object sender, System.Windows.RoutedEventArgs e) {
        // Each menu handler logs the operator action first and hands any exception to
        // HandleException with false, so nothing propagates to the event dispatcher.
        WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
        try {
            PopulateResultCodeGroups(machineParameters.ResultcodeImagesDir);
        }
        catch (System.Exception exc) {
            WELRORA.UtilsManaged.Utils.HandleException(exc, false);
        }
    }
    private void miRepopulateMethods_Click(object sender, System.Windows.RoutedEventArgs e) {
        WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
        try {
            // Sample methods are generated only for the method types this machine lists as
            // available, then added.
            var listOfMethods = ExampleData.GenerateSampleMethods(machineParameters.AvailableMethodTypes);
            AddNewMethods(listOfMethods);
        }
        catch (System.Exception exc) {
            WELRORA.UtilsManaged.Utils.HandleException(exc, false);
        }
    }

    private void miPopulateUsers_Click(object sender, System.Windows.RoutedEventArgs e) {
        WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
        try {
            this.PopulateUsers();
        }
        catch (System.Exception exc) {
            WELRORA.UtilsManaged.Utils.HandleException(exc, false);
        }
    }
    private void miImportUser_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
        try
        {
            // One settings object is built and the same instance is assigned to all three users;
            // angle and temperature auto-ranging are off, the others on.
            var uset = new WELRORA.SigmaInterfaces.UnitSettings
            {
                PreferredForceUnit = WELRORA.UtilsManaged.EnForceUnit.UNIT_N,
                PreferredEnergyUnit = WELRORA.UtilsManaged.EnEnergyUnit.UNIT_J,
                PreferredLengthUnit = WELRORA.UtilsManaged.EnLengthUnit.UNIT_um,
                PreferredTemperatureUnit = WELRORA.UtilsManaged.EnTemperatureUnit.UNIT_C,
                PreferredTimeUnit = WELRORA.UtilsManaged.EnTimeUnit.UNIT_s,
                PreferredAngleUnit = WELRORA.UtilsManaged.EnAngleUnit.UNIT_deg,
                PreferredMassUnit = WELRORA.UtilsManaged.EnMassUnit.UNIT_kg,
                EnableAutoRangingAngle = false,
                EnableAutoRangingEnergy = true,
                EnableAutoRangingForce = true,
                EnableAutoRangingLength = true,
                EnableAutoRangingMass = true,
                EnableAutoRangingTemperature = false,
                EnableAutoRangingTime = true,
                EnergyQuantity = WELRORA.UtilsManaged.EnUnitQuantity.QUANTITY_J,
                LengthQuantity = WELRORA.UtilsManaged.EnUnitQuantity.QUANTITY_um,
                ForceQuantity = WELRORA.UtilsManaged.EnUnitQuantity.QUANTITY_N,
                MassQuantity = WELRORA.UtilsManaged.EnUnitQuantity.QUANTITY_kg,
                TimeQuantity = WELRORA.UtilsManaged.EnUnitQuantity.QUANTITY_s,
            };

            // Three users, one per operator level, with invariant culture for formatting and UI.
            User[] arrUsers = new User[]
            {
                new User
                {
                    Name = "Operator1, imported",
                    Password = WELRORA.UtilsManaged.Utils.StringToByteArray("flip"),
                    OperatorLevel = WELRORA.SigmaInterfaces.EnOperatorLevel.SC_OperatorLevel_Operator,
                    Culture = System.Globalization.CultureInfo.InvariantCulture,
                    UICulture = System.Globalization.CultureInfo.InvariantCulture,
                    UserUnitSettings = uset
                },
                new User
                {
                    Name = "SuperVisor1, imported",
                    Password = WELRORA.UtilsManaged.Utils.StringToByteArray("flip"),
                    OperatorLevel = WELRORA.SigmaInterfaces.EnOperatorLevel.SC_OperatorLevel_Supervisor,
                    Culture = System.Globalization.CultureInfo.InvariantCulture,
                    UICulture = System.Globalization.CultureInfo.InvariantCulture,
                    UserUnitSettings = uset
                },
                new User
                {
                    Name = "Engineer1, imported",
                    Password = WELRORA.UtilsManaged.Utils.StringToByteArray("flip"),
                    OperatorLevel = WELRORA.SigmaInterfaces.EnOperatorLevel.SC_OperatorLevel_Engineer,
                    Culture = System.Globalization.CultureInfo.InvariantCulture,
                    UICulture = System.Globalization.CultureInfo.InvariantCulture,
                    UserUnitSettings = uset
                },
            };

            // Users are inserted in array order; a failure stops the loop and skips the users
            // after it.
            foreach (User user in arrUsers)
            {
                InsertUser(user);
            }
        }
        catch (System.Exception exc)
        {
            WELRORA.UtilsManaged.Utils.HandleException(exc, false);
        }
    }

    private void miDeleteUser_Click(object sender, System.Windows.RoutedEventArgs e) {
        WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
        try {
            // Names are removed one by one; a missing user is reported and the loop goes on with
            // the rest.
            string[] arrUserNames = new string[] { "Operator1, imported" };
            foreach (var userName in arrUserNames) {
                try {
                    DeleteUserByName(userName);
                }
                catch (UserNotFoundExeption exc) {
                    WELRORA.UtilsManaged.Utils.HandleException(exc, false);
                }
            }
        }
        catch (System.Exception exc) {
            // Any other exception ends the loop and is handled here.
            WELRORA.UtilsManaged.Utils.HandleException(exc, false);
        }
    }
    private void DeleteUserByName(string userName) {

        // Only the first user whose name matches exactly is deleted.
        foreach (WELRORA.SPCDatabase.USER_Users user in GetAllUsers()) {
            if (user.USER_UserName == userName) {
                DeleteUser(user);
                return;
            }
        }
        // Reached only when no user matched, which lets the caller report that case on its own.
        throw new UserNotFoundExeption("No user named '" + userName + "' found");
    }

    /// <summary>
    /// Event required by INotifyPropertyChanged.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private class LockClass
    {
    }

    #region WELRORA.SharedClasses.ISPCDataProviderInterface Members
    public WELRORA.SPCDatabase.MACR_Automations GetAutomationFromName(string name) {
        // Logs the requested name before searching.
        WELRORA.UtilsManaged45.Utils45.LogFunctionCall($"name: '{name}'", nameof(GetAutomationFromName));
        List<WELRORA.SPCDatabase.MACR_Automations> lst = new List<WELRORA.SPCDatabase.MACR_Automations>();

        // Scans all automations with an exact, case-sensitive name match.
        foreach (WELRORA.SPCDatabase.MACR_Automations mAuto in GetAllAutomations(null)) {
            if (mAuto.MACR_AutomationName == name) {
                lst.Add(mAuto);
            }
        }

        // Exactly one match is returned; none raises NOTFOUND and several raise MULTIMATCH with
        // the count, for example "Found 2 automations named 'X'".
        if (lst.Count == 1)
            return lst[0];
        if (lst.Count == 0)
            throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException($"Automation named '{name}' not found", WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.NOTFOUND);
        throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException($"Found {lst.Count} automations named '{name}'. Please delete all but one at the Sigma", WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.MULTIMATCH);
    }

    public WELRORA.SPCDatabase.MACR_Automations GetAutomationFromBarcode(string barcode, string testerSerialNr) {
        var automations = GetAllAutomationsWithBarcode(barcode, testerSerialNr);
        // A null or empty result raises BARCODE_NOTFOUND.
        if (automations == null || automations.Count < 1) {
            throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException(string.Format(WELRORA.CondorSigma.Resources.Automation_F1_MultipleAutomationsRegistered, barcode), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.BARCODE_NOTFOUND);
        }

        // More than one match raises BARCODE_MULTIMATCH, so only a unique match is returned.
        if (automations.Count > 1)
            throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException(string.Format(WELRORA.CondorSigma.Resources.Automation_F1_MultipleAutomationsRegisteredAfterParsing, barcode), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.BARCODE_MULTIMATCH);

        return automations.FirstOrDefault();
    }

    public string GetRelevantPieceOfBarcode(string barcode) {
        // Without a configured parser, or when none is obtained for it, the barcode is returned
        // unchanged; otherwise only the piece the parser extracts is returned.
        string automationBarcodeParser = machineParameters.AutomationBarcodeParser;
        if (!string.IsNullOrEmpty(automationBarcodeParser)) {
            BarcodeStringParser bcParser = GetBarcodeStringParser(automationBarcodeParser);
            if (bcParser != null)
                return bcParser.Parse(barcode);
        }
        return barcode;
    }
    #endregion
}
}
