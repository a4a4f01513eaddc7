using System.Windows;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Supplies the simulated measurement unit's UI element for display.
    /// The WPF element is handed out as object, so that the simulator also loads where WPF is
    /// absent (Mono) and serves its pipe there.
    /// </summary>
    internal interface ISimulatedMU
    {
        object GetUIElementSimulatedMU();
    }
}
