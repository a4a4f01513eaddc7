using System.Threading;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.BaseClasses
{
    /// <summary>
    /// A maintenance job the operator starts from the cleanup window: it can be executed (and
    /// cancelled through the token), its settings edited in its UI element and saved.
    /// </summary>
    public interface IMaintenanceTask
    {
        string Description { get; }

        void Execute(ISensorController sensorController, IMoveZWithTDDetection moveZWithTDDetection, CancellationToken cancellationToken);

        UIElement GetUIElement();

        void Save();
    }
}
