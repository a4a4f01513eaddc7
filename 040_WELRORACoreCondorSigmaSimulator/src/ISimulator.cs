using System.Windows;
using WELRORA.TesterInterface;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Entry points the host uses to show the panel and inject events.
    /// </summary>
    public interface ISimulator
    {
        UIElement GetUIElementSimulator();
        void SimulateLoadApplication();
        void SimulateUnloadApplication();
        void SendJoystickBtnsPressed(JoystickButtons btns);
        void SimulateError();
    }
}
