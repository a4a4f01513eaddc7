/*
 * Moves automations between the database and exchange files. Export temporarily swaps the
 * automation's byte data for a prepared copy, gathers its sample definitions and the methods they
 * use into an AutomationHelper, writes the files and puts the original bytes back. Import reads a
 * .autom file, or a .base64 file first decoded into one. It then either overwrites one same-named
 * automation or creates a new one with a unique name, adds any pattern, fiducial and entry rows
 * the file carries, and inserts or updates sample definitions. Database work runs under syncObject
 * and saves after each step so that newly assigned numbers can be read.
 */
namespace WELRORA.DatabaseFunctionality
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core.Objects.ELinq;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using SPCDatabase;
    using System.Diagnostics;
    using SharedClasses;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.CondorSigma;
    using WELRORA.CondorSigma.Database;

    public partial class CollectedDatabaseFunctions
    {

        /// <summary>
        /// Exports an automation into a .autom file and another 
        /// file that contains the automation in base64. 
        /// The base64 file is used by SPC trend tool 
        /// to import the automation when analyzing time series behaviour
        /// </summary>
        public string ExportAutomation(string pathName, MACR_Automations automationScript, SharedClasses.IPrepareByteArrayForImportExport importExportPreparer, string comment, bool exportEmbeddedXmlInCData = false)
        {
            Trace.WriteLine(string.Format("{0}('{1}', '{2}', '{3}')", Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name), pathName, automationScript.MACR_AutomationName, comment));

            // The original bytes are kept so the finally block can put them back, so the entity is
            // changed only while the export runs.
            byte[] savedAutomation = automationScript.MACR_Automation;
            string automationFileName = string.Empty;
            try
            {
                // The preparer gets the tester and false for the leadframe conversion flag, which
                // only the import path can set.
                automationScript.MACR_Automation = importExportPreparer.PrepareByteArrayForImportExport(
                    savedAutomation,
                    this.GetTester(),
                    false);

                AutomationHelper exportData = this.ExportAutomation(automationScript);
                exportData.AutomationScript = automationScript;
                // Export writes the files, using FiducialDir, and returns the file name that this
                // method passes back.
                automationFileName = exportData.Export(pathName, comment, this._databaseFunctionalityParameters.FiducialDir, exportEmbeddedXmlInCData: exportEmbeddedXmlInCData);
            }
            finally
            {
                automationScript.MACR_Automation = savedAutomation;
            }

            return automationFileName;
        }

        public MACR_Automations ImportAutomation(string pathName, SharedClasses.IPrepareByteArrayForImportExport importExportPreparer, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName = null, bool checkIfNameExists = false)
        {
            // A .base64 file is decoded and written as a .autom file of the same name beside it,
            // overwriting any existing file, and the import continues from that file.
            if (Path.GetExtension(pathName) == ".base64")
            {
                // this path is required by the SPC trend tool
                string base64FilePathName = pathName;
                string pathNameOfAutomationWithSameContent = Path.ChangeExtension(pathName, ".autom");
                byte[] automationRawData = Convert.FromBase64String(File.ReadAllText(base64FilePathName));
                File.WriteAllBytes(pathNameOfAutomationWithSameContent, automationRawData);
                pathName = pathNameOfAutomationWithSameContent;
            }

            AutomationHelper automationHelper = AutomationHelper.Import(pathName);
            this.ImportAutomation(automationHelper, importExportPreparer, convertLeadframeLoadEntryToSetUseLeadframeEntries, newAutomationName, checkIfNameExists,
                new AutomationModelServicesForDatabase(this._machineParameters, this, this._autogradingServiceUi, null, null));

            // In the create path, the private import has replaced AutomationScript with the new
            // database row. In the overwrite path, it is still the automation read from the file.
            this.SavePendingChanges();
            return automationHelper.AutomationScript;
        }

        /// <summary>
        /// Collects the automation, a copy of its sample definitions and the methods they
        /// reference. A definition whose method number cannot be found is reported in a message box
        /// and skipped, so the export goes on without that method. Any other lookup failure aborts
        /// the export with ExportAutomationException. AssociatedMethods stays unset, not empty,
        /// when no method was found.
        /// </summary>
        private AutomationHelper ExportAutomation(MACR_Automations automationScript)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                this.LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
            }
            lock (this.syncObject)
            {
                int automationNr = automationScript.MACR_AutomationNr;
                AutomationHelper automationExportData = new AutomationHelper()
                {
                    AutomationScript = automationScript,
                };

                System.Collections.Generic.List<MACR_SampleDefinitions> sampleDefinitions = this.GetSampleDefinitionsForAutomation(automationNr);
                if (sampleDefinitions != null)
                {
                    automationExportData.SampleDefinitions = new System.Collections.Generic.List<MACR_SampleDefinitions>(sampleDefinitions);
                }

                // associated methods
                if (sampleDefinitions != null)
                {
                    List<METH_Methods> associatedMethods = new List<METH_Methods>();
                    foreach (var sampleDefinition in sampleDefinitions)
                    {
                        try
                        {
                            if (sampleDefinition.MACR_MethodNr.HasValue)
                            {
                                int methodName = sampleDefinition.MACR_MethodNr.Value;
                                METH_Methods method = this.GetMethodByNumber(methodName);
                                associatedMethods.Add(method);
                            }
                        }
                        catch (CollectedDatabaseFunctionsException ex) when (ex.ErrorNumber == (int) ApplicationErrorsDb.CannotFindMethodByNumber)
                        {
                            Utils.ReportError(new ExportAutomationException("Error while exporting '" + automationScript.MACR_AutomationName + "'", ex)
                            {
                                ShowInMessageBox = true
                            });
                        }
                        catch (Exception ex)
                        {
                            throw new ExportAutomationException(
                                "Export automation \"" + automationScript.MACR_AutomationName + "\" failed",
                                ex)
                            {
                                ShowInMessageBox = true
                            };
                        }
                    }
                    if (associatedMethods.Count > 0)
                    {
                        automationExportData.AssociatedMethods = associatedMethods;
                    }
                }
                return automationExportData;
            }
        }

        /// <summary>
        /// Falls back to Automation for a null or empty name. If the name is already in the table,
        /// the next automation number is put in front of it; for example, Oven with latest number
        /// 41 becomes 42 Oven. The result is cut to 50 characters only after that check, so a new
        /// 60-character name keeps its first 50 characters.
        /// </summary>
        public string MakeAutomationNameUnique(string automationName)
        {
            string fixedName = string.IsNullOrEmpty(automationName) ? "Automation" : automationName;

            if (GetNumberOfOccurrencesInAutomationTable(fixedName) > 0)
            {
                fixedName = string.Format("{1} {0}", fixedName, (1 + GetLatestAutomationNr()));
            }

            if (fixedName.Length <= 50)
            {
                return fixedName;
            }
            automationName = fixedName.Substring(0, 50);
            return automationName;
        }

        /// <summary>
        /// Writes the automation from the file into the database and links its sample definitions.
        /// It overwrites an existing automation only when checkIfNameExists is set and exactly one
        /// automation has the requested name. With none, or with several, a new uniquely named
        /// automation is created instead.
        /// </summary>
        private void ImportAutomation(AutomationHelper automationHelper, SharedClasses.IPrepareByteArrayForImportExport importExportPreparer, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName, bool checkIfNameExists, IAutomationModelServices automationModelServices)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                this.LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
            }
            lock (this.syncObject)
            {
                MACR_Automations sourceAutomation = automationHelper.AutomationScript;
                // This keeps the source number only until the target automation is known. After that
                // it is replaced by the target's database number, which all child rows are linked to.
                int automationNumber = automationHelper.AutomationScript.MACR_AutomationNr;

                // overwrite automation with same name
                System.Collections.Generic.List<MACR_Automations> allAutomationsWithAutomationName = this.GetAllAutomationsWithAutomationName(newAutomationName ?? sourceAutomation.MACR_AutomationName);
                MACR_Automations theOtherAutomation = null;
                if (checkIfNameExists && allAutomationsWithAutomationName != null && allAutomationsWithAutomationName.Count == 1)
                {
                    theOtherAutomation = allAutomationsWithAutomationName.FirstOrDefault();
                }

                // The overwrite path keeps the existing name and number and brings in only field
                // values and sample definitions. The child row imports and the conversion below
                // apply only to new automations.
                if (theOtherAutomation != null)
                {
                    this.CopyAllAutomationFieldValuesExceptAutomationName(automationHelper.AutomationScript, theOtherAutomation, importExportPreparer, convertLeadframeLoadEntryToSetUseLeadframeEntries);
                    this.SavePendingChanges();
                    automationNumber = theOtherAutomation.MACR_AutomationNr;
                }
                else
                {
                    // create new automation
                    var automationNew = new MACR_Automations();
                    string automationNameFixed = newAutomationName ?? sourceAutomation.MACR_AutomationName;
                    automationNew.MACR_AutomationName = this.MakeAutomationNameUnique(automationNameFixed);

                    this.CopyAllAutomationFieldValuesExceptAutomationName(automationHelper.AutomationScript, automationNew, importExportPreparer, convertLeadframeLoadEntryToSetUseLeadframeEntries);
                    // The save comes before MACR_AutomationNr is read, so the number read is the
                    // one stored for the new row. The child rows and sample definitions are tied
                    // to that number.
                    this._dataContext.AddObject("MACR_Automations", automationNew);
                    this.SavePendingChanges();
                    automationNumber = automationNew.MACR_AutomationNr;

                    // Each of these calls sets the file rows' automation number to the new
                    // automation before adding them.
                    this.Compatibility511importAutomationEntries(automationHelper, automationNumber); // still hold AutomationEntries instead of 'FiducialAtAlignStation'
                    this.Compatibility511importPatterns(automationHelper, automationNumber);
                    this.Compatibility511importPatternEntries(automationHelper, automationNumber);
                    this.Compatibility511importFiducials(automationHelper, automationNumber);
                    this.Compatibility511importFiducialEntries(automationHelper, automationNumber);

                    // From here on the helper holds the new database row, which the public
                    // ImportAutomation returns to its caller.
                    automationHelper.AutomationScript = automationNew;
                    // Conversion runs only when the file brought no automation bytes but entry
                    // rows exist for the new automation. A conversion failure is reported, and the
                    // import continues with the rows as they are.
                    if (automationNew.MACR_Automation == null && this.CheckIfAutomationEntriesExistForAutomation(automationNew.MACR_AutomationNr))
                    {
                        // Do the convert of the automation
                        automationNameFixed = newAutomationName ?? sourceAutomation.MACR_AutomationName;
                        try
                        {
                            ConvertAutomationFromDatabase.ConvertAutomation(automationNew, this, automationModelServices);
                        }
                        catch (AutomationConversionException ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }

                    this.SavePendingChanges();
                }

                // Both paths end by importing sample definitions against the target's number.
                this.ImportSampleDefinitions(automationHelper, automationNumber);
            }
        }

        /// <summary>
        /// Copies the settings below onto the target and leaves its name and number untouched, so
        /// an overwritten automation keeps its identity. The automation bytes pass through the
        /// preparer, with the tester and the leadframe conversion flag, instead of being copied as
        /// they are.
        /// </summary>
        private void CopyAllAutomationFieldValuesExceptAutomationName(MACR_Automations automationSource, MACR_Automations automationTarget, SharedClasses.IPrepareByteArrayForImportExport importExportPreparer, bool convertLeadframeLoadEntryToSetUseLeadframeEntries)
        {
            automationTarget.MACR_ApplicationName = automationSource.MACR_ApplicationName;
            automationTarget.MACR_Automationremark = automationSource.MACR_Automationremark;
            automationTarget.MACR_BarCode = automationSource.MACR_BarCode;
            automationTarget.MACR_Continuous = automationSource.MACR_Continuous;
            automationTarget.MACR_LowSpeed = automationSource.MACR_LowSpeed;
            automationTarget.MACR_MaxSpeed = automationSource.MACR_MaxSpeed;
            automationTarget.MACR_SaveZHeight = automationSource.MACR_SaveZHeight;
            automationTarget.MACR_RunAutomationParameters = automationSource.MACR_RunAutomationParameters;
            automationTarget.MACR_Automation = importExportPreparer.PrepareByteArrayForImportExport(
                automationSource.MACR_Automation,
                this.GetTester(),
                convertLeadframeLoadEntryToSetUseLeadframeEntries);
        }

        /// <summary>
        /// Matches each definition from the file against the target automation by its DefinitionNr,
        /// inserting a missing one and updating an existing one. A file without sample definitions
        /// leaves the target's definitions unchanged.
        /// </summary>
        private void ImportSampleDefinitions(AutomationHelper automationHelper, int automationNumber)
        {
            IList<MACR_SampleDefinitions> sampleDefinitions = automationHelper.SampleDefinitions;
            if (sampleDefinitions != null)
            {
                List<METH_Methods> associatedMethods = automationHelper.AssociatedMethods;
                foreach (MACR_SampleDefinitions sampleDefinition in sampleDefinitions)
                {
                    MACR_SampleDefinitions sampleDefinitionInDB = this.TryGetSampleDefinition(automationNumber, sampleDefinition.DefinitionNr);
                    if (sampleDefinitionInDB == null)
                    {
                        this.InsertSampleDefinitionForImport(sampleDefinition, automationNumber, associatedMethods);
                    }
                    else
                    {
                        this.UpdateSampleDefinitionForImport(sampleDefinition, sampleDefinitionInDB, associatedMethods);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the definition row and fills it from the file. When its method number appears
        /// among the file's methods, a copy of that method is stored, flagged as an automation
        /// method, and saved so its new number can be linked. Otherwise the method number stays as
        /// InsertSampleDefinition left it.
        /// </summary>
        private void InsertSampleDefinitionForImport(MACR_SampleDefinitions sampleDefinition, int automationNumber, System.Collections.Generic.List<METH_Methods> associatedMethods)
        {
            MACR_SampleDefinitions newSampleDefinition = this.InsertSampleDefinition(automationNumber, sampleDefinition.DefinitionNr);
            if (newSampleDefinition != null)
            {
                newSampleDefinition.MACR_DefinitionDescription = sampleDefinition.MACR_DefinitionDescription;

                if (associatedMethods != null && sampleDefinition.MACR_MethodNr != null)
                {
                    METH_Methods associatedMethod = GetMethodByNumber(associatedMethods, sampleDefinition.MACR_MethodNr.Value);
                    if (associatedMethod != null)
                    {
                        IMethod method = GetMethodSetting(associatedMethod);
                        METH_Methods methodCopy = this.CopyMethod(associatedMethod, method, string.Empty);
                        methodCopy.METH_AutomationMethods = true;
                        this.SavePendingChanges();
                        newSampleDefinition.MACR_MethodNr = methodCopy.METH_MethodNr;
                    }
                }
            }

            // This block is skipped when the insert returned null.
            if (newSampleDefinition != null && sampleDefinition.MACR_FormNr != null)
            {
                // The form number is kept only if a form with that number exists here; otherwise
                // it is cleared. For example, form 7 from the file with no local form 7 ends as
                // null.
                newSampleDefinition.MACR_FormNr = sampleDefinition.MACR_FormNr;
                if (this.TryGetFormNr(sampleDefinition.MACR_FormNr.Value) == null)
                {
                    newSampleDefinition.MACR_FormNr = null;
                }
            }

            this.SavePendingChanges();
        }

        private void UpdateSampleDefinitionForImport(MACR_SampleDefinitions sampleDefinitionSource, MACR_SampleDefinitions sampleDefinitionTarget, System.Collections.Generic.List<METH_Methods> associatedMethods)
        {
            // The method number from the source file is kept when it names the same automation
            // method here, and remapped to the copy when one is made below.
            sampleDefinitionTarget.MACR_MethodNr = sampleDefinitionSource.MACR_MethodNr;
            // Unlike the insert path, the form number is copied here without checking that such a
            // form exists.
            sampleDefinitionTarget.MACR_FormNr = sampleDefinitionSource.MACR_FormNr;
            sampleDefinitionTarget.MACR_DefinitionDescription = sampleDefinitionSource.MACR_DefinitionDescription;

            if (associatedMethods != null && sampleDefinitionSource.MACR_MethodNr != null)
            {
                // Only the first file method with the definition's method number is considered.
                foreach (METH_Methods associatedMethod in associatedMethods.Where(m => m.METH_MethodNr == sampleDefinitionSource.MACR_MethodNr).Take(1))
                {
                    METH_Methods methodRecent = this.TryGetMethodByNumber(associatedMethod.METH_MethodNr, detach: true);

                    // A new copy is made when the local method with the same number is missing, is
                    // not an automation method, or has another name. For example, file method 17
                    // named Pull test against a local method 17 named Shear is copied under a new
                    // number. A local automation method 17 named Pull test is updated in place
                    // instead.
                    bool shouldUpdateDatabase = (methodRecent == null || !methodRecent.METH_AutomationMethods || methodRecent.METH_MethodName != associatedMethod.METH_MethodName);
                    if (shouldUpdateDatabase)
                    {
                        IMethod method = GetMethodSetting(associatedMethod);
                        METH_Methods methodCopy = this.CopyMethod(associatedMethod, method, string.Empty);
                        methodCopy.METH_AutomationMethods = true;
                        this.SavePendingChanges();
                        sampleDefinitionTarget.MACR_MethodNr = methodCopy.METH_MethodNr;
                    }
                    else
                    {
                        // The in-place update copies the fields below but leaves the name and the
                        // automation flag, which the check above already found to match.
                        methodRecent.METH_MethodObject = associatedMethod.METH_MethodObject;
                        methodRecent.METH_MethodOrderNr = associatedMethod.METH_MethodOrderNr;
                        methodRecent.METH_MethodType = associatedMethod.METH_MethodType;
                        methodRecent.METH_ModificationDate = associatedMethod.METH_ModificationDate;
                        methodRecent.METH_ModificationTime = associatedMethod.METH_ModificationTime;
                        methodRecent.METH_Destructive = associatedMethod.METH_Destructive;
                        methodRecent.METH_FormNr = associatedMethod.METH_FormNr;
                        methodRecent.METH_AutoResultcode = associatedMethod.METH_AutoResultcode;
                        methodRecent.METH_ResultcodeGroupNr = associatedMethod.METH_ResultcodeGroupNr;
                        methodRecent.METH_ResultcodeIndex = associatedMethod.METH_ResultcodeIndex;
                        methodRecent.METH_SensorMaxForceRange = associatedMethod.METH_SensorMaxForceRange;
                        this.SavePendingChanges();
                    }
                }
            }

            this.SavePendingChanges();
        }

        /// <summary>
        /// Gives each row the new automation's number, then adds and saves the rows one at a time.
        /// The three importers below follow the same pattern for their own tables.
        /// </summary>
        private void Compatibility511importAutomationEntries(AutomationHelper automationHelper, int automationNumber)
        {
            IList<MACR_AutomationEntries> automationEntries = automationHelper.AutomationEntries;
            if (automationEntries != null)
            {
                foreach (var entry in automationEntries)
                {
                    entry.MACR_AutomationNr = automationNumber;
                    this._dataContext.AddObject("MACR_AutomationEntries", entry);
                    this.SavePendingChanges();
                }
                this.SavePendingChanges();
            }
        }

        private void Compatibility511importFiducialEntries(AutomationHelper automationHelper, int automationNumber)
        {
            IList<MACR_FiducialEntries> fiducialEntries = automationHelper.FiducialEntries;
            if (fiducialEntries != null)
            {
                foreach (var entry in fiducialEntries)
                {
                    entry.MACR_AutomationNr = automationNumber;
                    this._dataContext.AddObject("MACR_FiducialEntries", entry);
                    this.SavePendingChanges();
                }
                this.SavePendingChanges();
            }
        }

        private void Compatibility511importPatternEntries(AutomationHelper automationHelper, int automationNumber)
        {
            IList<MACR_PatternEntries> patternEntries = automationHelper.PatternEntries;
            if (patternEntries != null)
            {
                foreach (var entry in patternEntries)
                {
                    entry.MACR_AutomationNr = automationNumber;
                    this._dataContext.AddObject("MACR_PatternEntries", entry);
                    this.SavePendingChanges();
                }
                this.SavePendingChanges();
            }
        }

        /// <summary>
        /// Fiducials are added before their entries, which refer to them.
        /// </summary>
        private void Compatibility511importFiducials(AutomationHelper automationHelper, int automationNumber)
        {
            IList<MACR_Fiducial> fiducials = automationHelper.Fiducials;
            if (fiducials != null)
            {
                foreach (var fiducial in fiducials)
                {
                    fiducial.MACR_AutomationNr = automationNumber;
                    this._dataContext.AddObject("MACR_Fiducial", fiducial);
                    this.SavePendingChanges();
                }
                this.SavePendingChanges();
            }
        }

        /// <summary>
        /// Patterns are added before their entries, which refer to them.
        /// </summary>
        private void Compatibility511importPatterns(AutomationHelper automationHelper, int automationNumber)
        {
            IList<MACR_Patterns> patterns = automationHelper.Patterns;
            if (patterns != null)
            {
                foreach (var pattern in patterns)
                {
                    pattern.MACR_AutomationNr = automationNumber;
                    pattern.MACR_PatternNr = pattern.MACR_PatternNr;
                    this._dataContext.AddObject("MACR_Patterns", pattern);
                    this.SavePendingChanges();
                }
                this.SavePendingChanges();
            }
        }

        /// <summary>
        /// Searches the file's methods in order for the first one with the given number and returns
        /// null when none matches. Unlike the lookup by number used during export, it never reads
        /// the database.
        /// </summary>
        private static METH_Methods GetMethodByNumber(System.Collections.Generic.IEnumerable<METH_Methods> methods, int methodNr)
        {
            foreach (METH_Methods method in methods)
            {
                if (method.METH_MethodNr == methodNr)
                {
                    return method;
                }
            }
            return null;
        }
    }
}
