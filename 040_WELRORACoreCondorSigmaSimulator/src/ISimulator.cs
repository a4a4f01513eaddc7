using System.Windows;
using WELRORA.TesterInterface;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Entry points the host uses to show the panel and inject events.
    /// The WPF element is handed out as object, so that the simulator also loads where WPF is
    /// absent (Mono) and serves its pipe there.
    /// </summary>
    public interface ISimulator
    {
        object GetUIElementSimulator();
        void SimulateLoadApplication();
        void SimulateUnloadApplication();
        void SendJoystickBtnsPressed(JoystickButtons btns);
        void SimulateError();
    }
}
