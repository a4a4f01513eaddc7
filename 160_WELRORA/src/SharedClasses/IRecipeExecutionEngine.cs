/*
 * Stores and runs automation recipes under remote control. Recipes are stored, uploaded, listed,
 * fetched as bytes, deleted or cleared by name. One recipe is selected by a criterion and is then
 * executed, paused, resumed, stopped or exported. The run-control calls receive an IRemoteOnline,
 * and the execution outcome is read back as a string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public interface IRecipeExecutionEngine
    {
        void IndicateAutomationUnderRemoteControl(bool underRemoteControl);
        List<AutomationRecipe> GetRecipes();
        void StoreRecipe(string fileName, string recipeName);
        byte[] GetRecipeByName(string recipeName);
        Task<bool> UploadRecipeToImport(string recipeName, byte[] recipe);
        void DeleteRecipeByName(string recipeName);
        void ClearAllRecipes();
        List<IMethodExport> GetKeyParameters(string recipeName);
        Task SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium);
        string GetRecipeExecutionResult();
        Task ExchangeRemoteOnline(IRemoteOnline remoteOnline);
        Task<bool> ExecuteSelectedRecipe(IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters);
        void PauseSelectedRecipe(IRemoteOnline remoteOnline);
        void ResumeSelectedRecipe(IRemoteOnline remoteOnline);
        Task<string> ExportSelectedRecipe();
        Task<bool> StopSelectedRecipe(IRemoteOnline remoteOnline, string message);
    }
}
