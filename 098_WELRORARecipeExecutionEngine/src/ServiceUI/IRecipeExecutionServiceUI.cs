/*
 * Public contract of the recipe execution engine, extending the shared engine interface with a
 * setup call that wires in the collaborating services.
 */
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.RecipeExecutionEngine.ServiceUI
{
    public interface IRecipeExecutionServiceUI : WELRORA.SharedClasses.IRecipeExecutionEngine
    {
        /// <summary>
        /// Unlike the execution service's Initialize, this one also takes the
        /// support515OrOlderFormat flag, as the data service's Initialize does.
        /// </summary>
        void Initialize( IAutomationDataServiceUI automationDataServiceUI,
                                IAutomationRunOrEditServiceUI automationRunOrEditServiceUI,
                                IAutomationModelServices automationModelServices,
                                IRemoteHost remoteHost,
                                IMapVariableNameToFieldNameServiceUI mappingService,
                                IWindowWithRemoteControlIndication indicatorWindow,
                                bool support515OrOlderFormat );
    }
}
