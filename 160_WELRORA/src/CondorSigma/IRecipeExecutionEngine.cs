using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
  /// <summary>
  /// All methods in this interface are asynchronous except IndicateAutomationUnderContrl and ExchangeMetaData if the interface isn't an Interlock.
  /// </summary>
  public interface IRecipeExecutionEngine
  {
    /// <summary>
    /// Besides ExchangeMetaData, this is the call the summary names as not asynchronous.
    /// </summary>
    void IndicateAutomationUnderRemoteControl(Boolean underRemoteControl);

    /// <summary>
    /// Returns a list of available recipes
    /// </summary>
    List<AutomationRecipe> GetRecipes();

    /// <summary>
    /// Downloads the recipe with a given recipe name from a file.
    /// Rarely used. Recipes are normally "overwritten", when transferring them via the ImpExp Plugin.
    /// </summary>
    void StoreRecipe(String fileName, String recipeName);

    /// <summary>
    /// Import recipe from tester. Retrieved byte[] has to be completely stored locally, at tester and also on client PC.
    /// </summary>
    byte[] GetRecipeByName(String recipeName);

    /// <summary>
    /// Upload recipe to Tester. Local Tester user needs permission to change test recipes.
    /// Later tests with the same recipe must use the metadata stored at tester, 
    /// therefore tester should increment recipe version and add a comment mentioning the source and import date.
    /// This is a client activity, because tester is often run remotely, i.e. over a connection with unreliable bandwidth and stability.
    /// </summary>
    void UploadRecipeToImport(String recipeName, byte[] recipe);

    /// <summary>
    /// The recipe is chosen by name, like GetRecipeByName.
    /// </summary>
    void DeleteRecipeByName(String recipeName);

    /// <summary>
    /// Removes every recipe, not just the selected one.
    /// </summary>
    void ClearAllRecipes();

    List<IMethodExport> GetKeyParameters(String recipeName);

    /// <summary>
    /// How selectionCriterium is read depends on selectAutomationRecipyBy.
    /// </summary>
    void SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, String selectionCriterium);
    /// <summary>
    /// Result text for the selected recipe. Call it after ExecuteSelectedRecipe.
    /// </summary>
    String GetRecipeExecutionResult();

    /// <summary>
    /// metadata is a dictionary of metadata
    /// </summary>
    /// <remarks>
    /// The implementation of this function is blocking. 
    /// </remarks>
    /// <param name="remoteOnline">the remote client</param>
    /// <param name="formName">the instance name of the measurement form (unique for each measurement form)</param>
    void ExchangeMetaData(IRemoteOnline remoteOnline, string formName, System.Collections.Generic.IDictionary<String, String> metadata);

    /// <summary>
    /// Runs the recipe chosen by SelectRecipeForExecution, so select one first. Start parameters
    /// are optional.
    /// </summary>
    void ExecuteSelectedRecipe(IRemoteOnline remoteOnline, System.Collections.Generic.IDictionary<String, String> optionalStartParameters);
    /// <summary>
    /// Pause and resume act on the selected recipe for the given remote client.
    /// </summary>
    void PauseSelectedRecipe(IRemoteOnline remoteOnline);
    void ResumeSelectedRecipe(IRemoteOnline remoteOnline);

    /// <returns>size must be 4KB, Xml-Binary content of InterlockRecipeState.</returns>
    String ExportSelectedRecipe();
  }
}
