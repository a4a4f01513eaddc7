using System.Windows;

namespace WELRORA.BaseClasses
{
    /// <summary>
    /// One step of the first-time set-up of a tester, measurement unit or sensor. Initialize finds
    /// out whether the step is done; the set-up screen runs the open steps that may run
    /// automatically, the others when the operator starts them.
    /// </summary>
    public interface IProductionTask
    {
        string Description { get; }

        bool IsDone { get; }

        bool ExecuteAutomatically { get; }

        void Initialize();

        void Execute(Window parentWindow);

        UIElement GetUIElement(IBusyIndicator busyIndicator);
    }
}
