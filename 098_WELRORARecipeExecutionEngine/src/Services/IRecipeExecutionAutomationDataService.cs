/*
 * Contract for managing stored automation recipes: storing one from a file, reading its raw bytes,
 * listing, deleting, uploading for import, reading key parameters and selecting one for execution.
 */
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WELRORA.RecipeExecutionEngine.Services
{
    public interface IRecipeExecutionAutomationDataService
    {
        void Initialize( IAutomationDataServiceUI automationDataService, IAutomationModelServices automationModelServices, bool support515OrOlderFormat );
        void ClearAllRecipes();
        void DeleteRecipeByName( string recipeName );
        List<IMethodExport> GetKeyParameters( string recipeName );
        byte[] GetRecipeByName( string recipeName );
        List<AutomationRecipe> GetRecipes();
        /// <summary>
        /// Takes the same mode and criterion pair that GetAutomationHelper.GetAutomation accepts,
        /// but no tester serial number.
        /// </summary>
        Task SelectRecipeForExecution( SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium );
        void StoreRecipe( string filePath, string recipeName );
        Task<bool> UploadRecipeToImport( string recipeName, byte[] recipe );
    }
}
