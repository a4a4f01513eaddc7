using System;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    /// <summary>
    /// Specifies the events that the recipe model class must expose to implement the 
    /// interface IProcessRecipeClient or IProcessRecipeServer.
    /// </summary>
    public interface IProcessRecipeManagement
    {
        /// <summary>
        /// Raised if a recipe was request to be send. The recipe contains PPID, PPBody and PPLength.
        /// </summary>
        event EventHandler<FormattedPPEventArgs> FormattedProcessProgramRequest;
        /// <summary>
        /// Raised when a recipe was send to equipment. The recipe contains PPID. The host is expecting
        /// an acknowledgement.
        /// </summary>
        event EventHandler<FormattedPPAckEventArgs> FormattedProcessProgramSend;
        /// <summary>
        /// Provides the data for the recipe. Recipe data is provided in a XML-string.
        /// </summary>
        event EventHandler<RecipeDataEventArgs> LoadRecipeDataEvent;
        /// <summary>
        /// Raised when a recipe was stored (with new PPID) or written over. When new PPID then 
        /// the other party is looking for an acknowledgement.
        /// </summary>
        event EventHandler<ProcessRecipeEventArgs> ProcessRecipeEvent;
        /// <summary>
        /// Raised when a complete recipe was received including PPID and PPBody.
        /// </summary>
        event EventHandler<RecipeDataAckEventArgs> SaveRecipeDataEvent;
        /// <summary>
        /// Raised when a PPID is being deleted
        /// </summary>
        event EventHandler<DeletePPEventArgs> DeleteProcessProgramRequest;
        /// <summary>
        /// Raised when current EPPD was requested
        /// </summary>
        event EventHandler<EPPDEventArgs> CurrentEPPDRequest;
    }
}
