using System;
using System.Threading.Tasks;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.UplineMachine.ServiceUI
{
    /// <summary>
    /// Public surface of the mock upline machine, used by the mock digital I/O in SMEMA mode.
    /// </summary>
    public interface IMockUplineMachineServiceUi
    {
        void Initialize(MockUplineMachineSettings settings, IMainLoggerInterceptor logger);

        /// <summary>
        /// This machine signals ready (true) or not ready; with ready the task completes once the
        /// upline machine has put its board on.
        /// </summary>
        Task OnSigmaReady(bool ready);

        void AddOnBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnBoardAvailableChangedHandler(EventHandler handler);

        bool IsBoardAvailable();
    }
}
