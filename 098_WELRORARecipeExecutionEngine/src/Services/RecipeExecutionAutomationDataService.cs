/*
 * Manages stored automation recipes through the automation data service: listing, deleting,
 * exporting to a file or to bytes, importing uploaded bytes, and choosing the recipe a remote host
 * will run. Selection writes the chosen automation into the shared RecipeServiceSingleton under
 * its lock, and the execution service later reads it from there. Byte transfer in both directions
 * goes through a temporary .autom file, so import and export each use a single file-based path.
 * Initialize must be called first, since the public members dereference the stored services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using WELRORA.RecipeExecutionEngine.Helpers;
using AM = AutomationModel.Entries.Automation;

namespace WELRORA.RecipeExecutionEngine.Services
{
    public class RecipeExecutionAutomationDataService: IRecipeExecutionAutomationDataService
    {
        #region Private Fields

        private IAutomationDataServiceUI _automationDataService;
        private IAutomationModelServices _automationModelServices;
        /// <summary>
        /// Forwarded as the last argument of ExportAutomation when a recipe is written to a file.
        /// </summary>
        private bool _support515OrOlderFormat;

        /// <summary>
        /// Barcode returned by the lookup that picked the current recipe; assigned only when that
        /// lookup found a recipe.
        /// </summary>
        private string _barcodeUsedForSelection;

		#endregion
		#region Private classes

		internal class LockClass { }

		#endregion
		#region Public interface

		public void Initialize(IAutomationDataServiceUI automationDataService, IAutomationModelServices automationModelServices, bool support515OrOlderFormat)
        {
            _automationDataService = automationDataService;
            _automationModelServices = automationModelServices;
            _support515OrOlderFormat = support515OrOlderFormat;
        }

        public void ClearAllRecipes()
        {
            _automationDataService.DeleteAllAutomations();
        }

        public void DeleteRecipeByName(string recipeName)
        {
            // Every automation stored under that name is deleted, not just the first.
            List<MACR_Automations> automations = _automationDataService.GetAllAutomationsWithAutomationName(recipeName);
            foreach (MACR_Automations automation in automations)
            {
                _automationDataService.DeleteAutomation(automation);
            }
        }
        public List<IMethodExport> GetKeyParameters(string recipeName)
        {
            List<MACR_Automations> automations = _automationDataService.GetAllAutomationsWithAutomationName(recipeName);
            // A null list yields null; an empty list passes null from FirstOrDefault to the method
            // lookup.
            if (automations == null)
            {
                return null;
            }
            // Only the first automation with the name supplies the key parameters, and the result
            // is copied into a new list.
            return _automationDataService.GetAllMethodsForAutomation(automations.FirstOrDefault())
                ?.ToList();
        }

        public byte[] GetRecipeByName(string recipeName)
        {
            // The best way to get a recipe is to store it in a file and to read the file back.
            // This way only one export/ export interface is needed.
            string tempFilePath = Utils.GetTempFileName(".autom");
            // The finally block removes the temporary file whether the export or the read
            // succeeded or threw.
            try
            {
                StoreRecipe(tempFilePath, recipeName);
                return File.ReadAllBytes(tempFilePath);
            }
            finally
            {
                File.Delete(tempFilePath);
            }
        }

        public List<AutomationRecipe> GetRecipes()
        {
            return _automationDataService.GetAllAutomationRecipies();
        }

        public async Task SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium)
        {
            string functionName = nameof(SelectRecipeForExecution);
            Trace.WriteLine($" {functionName}({nameof(selectAutomationRecipyBy)}: {selectAutomationRecipyBy}, {nameof(selectionCriterium)}: '{selectionCriterium}')");
            // The tester is read before the background task so its serial number can feed a
            // barcode-based lookup.
            ITester tester = _automationModelServices.GetTester();
            MACR_Automations automationRecipeToBeStartedByRemoteHost = RecipeServiceSingleton.Instance.AutomationRecipeToBeStartedByRemoteHost;
            // Reset first, so the flag reads true only when this call goes on to redo the
            // selection.
            RecipeServiceSingleton.Instance.SelectedRecipeChanged = false;
            // The lookup is skipped only when the singleton already holds a recipe with this name,
            // selection is by recipe name, and the model's current automation has that name.
            // Selecting by any other criterion always repeats the lookup, because the helper
            // returns false for it.
            if (automationRecipeToBeStartedByRemoteHost == null
                || automationRecipeToBeStartedByRemoteHost.MACR_AutomationName != selectionCriterium
                || !AutomationAlreadySelectedHelper.AutomationAlreadySelected(selectAutomationRecipyBy, selectionCriterium, _automationModelServices))
            {
                await TaskServices.RunTask(string.Empty, () =>
                {
                    // The shared lock keeps execution and export from reading the selected recipe
                    // while it is being replaced.
                    lock (RecipeServiceSingleton.Instance.SyncObjectRemoteControl)
                    {
                        RecipeServiceSingleton.Instance.SelectedRecipeChanged = true;

                        // Get automation
                        automationRecipeToBeStartedByRemoteHost = GetAutomationHelper.GetAutomation(selectAutomationRecipyBy,
                            selectionCriterium, tester?.SerialNumber, _automationDataService, out string barcode);

                        // Stored even when null, so a failed lookup clears the previous selection
                        // instead of leaving it in place.
                        RecipeServiceSingleton.Instance.AutomationRecipeToBeStartedByRemoteHost = automationRecipeToBeStartedByRemoteHost;

                        if (automationRecipeToBeStartedByRemoteHost != null)
                        {
                            _barcodeUsedForSelection = barcode;
                            Utils.ReportProgress($"Selected automation '{automationRecipeToBeStartedByRemoteHost.MACR_AutomationName}'");
                        }
                    }

                    // The not-found exception is thrown after the lock has been released.
                    if (automationRecipeToBeStartedByRemoteHost == null)
                    {
                        throw new CannotFindAutomationRecipeException($"Automation/Recipe '{selectionCriterium}' not found",
                            SigmaInterfaceApplicationErrors.NoRecipeWithCriteriumFound);
                    }
                }).ConfigureAwait(false);
            }
            else
            {
                Trace.WriteLine($"Automation with name '{selectionCriterium}' is already selected. Recipe has not changed.");
            }
        }

        public void StoreRecipe(string filePath, string recipeName)
        {
            List<MACR_Automations> automations = _automationDataService.GetAllAutomationsWithAutomationName(recipeName);
            string infoText = "WELRORA Automation recipe with recipe name " + recipeName + " is exported to " + filePath;
            // Only the first automation with the recipe name is exported, and the info text that
            // names the recipe and target path goes with it.
            _automationDataService.ExportAutomation(filePath, automations.FirstOrDefault(),
                AM.ImportExportPreparer, infoText, _support515OrOlderFormat);
        }

        public async Task<bool> UploadRecipeToImport(string recipeName, byte[] recipe)
        {
            string filePath = Utils.GetTempFileName(".autom");
            // Set inside the background task, and read after that task has been awaited.
            bool IsSucces = false;
            try
            {
                await TaskServices.RunTask(nameof(UploadRecipeToImport), () =>
                {
                    File.WriteAllBytes(filePath, recipe);
                    // The import is stored as a new automation named recipeName, without
                    // converting leadframe load entries.
                    MACR_Automations automations = _automationDataService.ImportAutomation(filePath,
                        AM.ImportExportPreparer, false, recipeName);
                    File.Delete(filePath);
                    // Success means only that the import returned an automation object.
                    if (automations != null)
                    {
                        IsSucces = true;
                    }
				}).ConfigureAwait(false);
                return IsSucces;

            }
            catch (Exception e)
            {
                Utils.HandleException(e);
                return false;
            }
        }
        #endregion
    }
}
