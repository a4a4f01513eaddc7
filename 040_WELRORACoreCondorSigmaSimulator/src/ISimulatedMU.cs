using System.Windows;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Supplies the simulated measurement unit's UI element for display.
    /// </summary>
    internal interface ISimulatedMU
    {
        UIElement GetUIElementSimulatedMU();
    }
}
