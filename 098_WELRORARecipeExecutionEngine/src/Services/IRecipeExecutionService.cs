/*
 * Contract for running the currently selected recipe: starting, pausing, resuming, stopping,
 * exporting and querying the result, plus the remote-online exchange and the remote-control
 * indicator. Most calls take the IRemoteOnline connection that the action relates to.
 */
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WELRORA.RecipeExecutionEngine.Services
{
    public interface IRecipeExecutionService
    {
        /// <summary>
        /// Sets up the collaborators the other members depend on. Unlike the data service's
        /// Initialize, it takes no recipe-format flag.
        /// </summary>
        void Initialize( IAutomationDataServiceUI automationDataServiceUI,
                                IAutomationRunOrEditServiceUI automationRunOrEditServiceUI,
                                IAutomationModelServices automationModelServices,
                                IRemoteHost remoteHost,
                                IMapVariableNameToFieldNameServiceUI mappingService,
                                IWindowWithRemoteControlIndication indicatorWindow );
        Task ExchangeRemoteOnline( IRemoteOnline remoteOnline );
        /// <summary>
        /// Optional start parameters are passed as name-to-value string pairs.
        /// </summary>
        Task<bool> ExecuteSelectedRecipe( IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters );
        Task<string> ExportSelectedRecipe();
        string GetRecipeExecutionResult();
        void PauseSelectedRecipe( IRemoteOnline remoteOnline );
        void ResumeSelectedRecipe( IRemoteOnline remoteOnline );
        /// <summary>
        /// Stopping takes a message along with the remote connection and reports success
        /// asynchronously.
        /// </summary>
        Task<bool> StopSelectedRecipe( IRemoteOnline remoteOnline, string message );
        void IndicateAutomationUnderRemoteControl( bool underRemoteControl );
    }
}
