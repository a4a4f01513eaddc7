using System.Windows;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Supplies a UI element for the host window to display.
    /// The WPF element is handed out as object, so that the simulator also loads where WPF is
    /// absent (Mono) and serves its pipe there.
    /// </summary>
    public interface IApplication
    {
        object GetUIElementApplication();
    }
}
