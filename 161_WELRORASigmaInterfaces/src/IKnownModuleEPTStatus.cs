/*
 * Maps each module that publishes status changes to a module status, in an observable dictionary.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaInterfaces
{
    public interface IKnownModuleEPTStatus
    {
        ObservableDictionary<IPublishesModuleStatusChangedEvents, ModuleStatus> EquipmentStatusses { get; }
    }
}
