using System.Windows;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Supplies a UI element for the host window to display.
    /// </summary>
    public interface IApplication
    {
        UIElement GetUIElementApplication();
    }
}
