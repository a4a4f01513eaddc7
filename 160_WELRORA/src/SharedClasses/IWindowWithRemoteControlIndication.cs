using System.Windows;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// The main window as the recipe execution engine sees it: it shows whether an automation runs
    /// under remote control, and owns the windows the engine opens.
    /// </summary>
    public interface IWindowWithRemoteControlIndication
    {
        void IndicateAutomationUnderRemoteControl(bool underRemoteControl);

        Window GetMainWindow();
    }
}
