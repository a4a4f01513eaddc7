/*
 * Builds its own IoC container on construction and forwards each recipe call to one of two
 * services resolved from it. Storage, listing and selection of recipes go to the automation data
 * service; remote execution control goes to the execution service. Initialize must run before any
 * other member, because both service fields stay null until then and every forwarding call
 * dereferences them. Selection must come before execution or export, since the selected recipe is
 * passed between the two services only through the shared RecipeServiceSingleton. Async members
 * await with ConfigureAwait(false), so their continuations do not return to the caller's context.
 */
using System.Collections.Generic;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.CondorSigma;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.RecipeExecutionEngine.Bootstrap;
using WELRORA.RecipeExecutionEngine.Services;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using IRecipeExecutionEngine = WELRORA.SharedClasses.IRecipeExecutionEngine;
using System.Threading.Tasks;

namespace WELRORA.RecipeExecutionEngine.ServiceUI
{
    public class RecipeExecutionServiceUI : IRecipeExecutionServiceUI, IRecipeExecutionEngine
	{
		/// <summary>
		/// Container created and built once per instance; both services are resolved from it in
		/// Initialize.
		/// </summary>
		private readonly GenericContainerBuilder _recipeExecutionServiceContainer;
        private IRecipeExecutionAutomationDataService _recipeAutomationDataService;
        private IRecipeExecutionService _recipeExecutionService;

        public RecipeExecutionServiceUI()
        {
            _recipeExecutionServiceContainer = new RecipeExecutionEngineContainer().Bootstrap();
            // Build runs in the constructor so that Resolve in Initialize works on a finished
            // container.
            _recipeExecutionServiceContainer.Build();
        }
		#region Initialize & Clear Recipe

		public void Initialize(IAutomationDataServiceUI automationDataServiceUI, IAutomationRunOrEditServiceUI automationRunOrEditServiceUI, IAutomationModelServices automationModelServices, IRemoteHost remoteHost,
            IMapVariableNameToFieldNameServiceUI mappingService, IWindowWithRemoteControlIndication indicatorWindow, bool support515OrOlderFormat)
        {
            // Resolution happens on every Initialize call, so a second call replaces both service
            // fields with whatever the container now returns.
            _recipeAutomationDataService = _recipeExecutionServiceContainer.Resolve<IRecipeExecutionAutomationDataService>();
            _recipeExecutionService = _recipeExecutionServiceContainer.Resolve<IRecipeExecutionService>();
            // Only the data service receives the old-format flag; it passes it on when exporting a
            // recipe to a file.
            _recipeAutomationDataService.Initialize(automationDataServiceUI, automationModelServices, support515OrOlderFormat);
            // The execution service gets the run/edit service, remote host, field-name mapping and
            // indicator window it needs to load, run and report recipes.
            _recipeExecutionService.Initialize(automationDataServiceUI, automationRunOrEditServiceUI, automationModelServices, remoteHost, mappingService, indicatorWindow);
        }

        public void ClearAllRecipes()
        {
            _recipeAutomationDataService.ClearAllRecipes();
        }
        public void DeleteRecipeByName(string recipeName)
        {
            _recipeAutomationDataService.DeleteRecipeByName(recipeName);
        }
		#endregion
		#region Load & Get Recipe

		public List<IMethodExport> GetKeyParameters(string recipeName)
        {
            return _recipeAutomationDataService.GetKeyParameters(recipeName);
        }
        /// <summary>
        /// The bytes come from exporting the recipe to a temporary file and reading that file back.
        /// </summary>
        public byte[] GetRecipeByName(string recipeName)
        {
            return _recipeAutomationDataService.GetRecipeByName(recipeName);
        }

        public List<AutomationRecipe> GetRecipes()
        {
            return _recipeAutomationDataService.GetRecipes();
        }

        /// <summary>
        /// On success the chosen automation is stored in the shared singleton, where
        /// ExecuteSelectedRecipe and ExportSelectedRecipe read it; a failed lookup clears it and
        /// throws.
        /// </summary>
        public async Task SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium)
        {
            await _recipeAutomationDataService.SelectRecipeForExecution(selectAutomationRecipyBy, selectionCriterium).ConfigureAwait(false);
		}

        public void StoreRecipe(string filePath, string recipeName)
        {
            _recipeAutomationDataService.StoreRecipe(filePath, recipeName);
        }
        public async Task<bool> UploadRecipeToImport(string recipeName, byte[] recipe)
        {
            return await _recipeAutomationDataService.UploadRecipeToImport(recipeName, recipe).ConfigureAwait(false);
		}
		#endregion

		#region Remote control functionality

		public async Task ExchangeRemoteOnline(IRemoteOnline remoteOnline)
        {
            await _recipeExecutionService.ExchangeRemoteOnline(remoteOnline).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns true only after the recipe run has finished; failures surface as exceptions
		/// rather than as false.
		/// </summary>
		public async Task<bool> ExecuteSelectedRecipe(IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters)
		{
            return await _recipeExecutionService.ExecuteSelectedRecipe(remoteOnline, optionalStartParameters).ConfigureAwait(false);
		}
        public async Task<string> ExportSelectedRecipe()
        {
            return await _recipeExecutionService.ExportSelectedRecipe().ConfigureAwait(false);
        }
		/// <summary>
		/// Synchronous, unlike the other execution calls, because the execution service reads run
		/// statistics directly.
		/// </summary>
		public string GetRecipeExecutionResult()
		{
            return _recipeExecutionService.GetRecipeExecutionResult();
        }

		public void PauseSelectedRecipe(IRemoteOnline remoteOnline)
		{
            _recipeExecutionService.PauseSelectedRecipe(remoteOnline);
		}

		public void ResumeSelectedRecipe(IRemoteOnline remoteOnline)
		{
            _recipeExecutionService.ResumeSelectedRecipe(remoteOnline);
		}

		public async Task<bool> StopSelectedRecipe(IRemoteOnline remoteOnline, string message)
		{
            return await _recipeExecutionService.StopSelectedRecipe(remoteOnline, message).ConfigureAwait(false);
        }

		/// <summary>
		/// Passing true has no effect; passing false clears the current automation and resets the
		/// remote-online parameter.
		/// </summary>
		public void IndicateAutomationUnderRemoteControl(bool underRemoteControl)
		{
            _recipeExecutionService.IndicateAutomationUnderRemoteControl(underRemoteControl);
		}
		#endregion
	}
}
