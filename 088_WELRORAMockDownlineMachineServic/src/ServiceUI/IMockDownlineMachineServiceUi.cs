using System;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.DownlineMachine.ServiceUI
{
    /// <summary>
    /// Public surface of the mock downline machine, used by the mock digital I/O in SMEMA mode.
    /// </summary>
    public interface IMockDownlineMachineServiceUi
    {
        void Initialize(IMainLoggerInterceptor logger);

        /// <summary>
        /// This machine offers a board (true) or the board has left (false); blocks while the
        /// downline machine gets ready or processes.
        /// </summary>
        void OnSigmaHasBoardAvailable(bool boardAvailable);

        void OnSigmaHasFailedBoardAvailable(bool value);

        void AddOnMachineIsReadyChangedHandler(EventHandler handler);

        void RemoveOnMachineIsReadyChangedHandler(EventHandler handler);

        bool IsReady();
    }
}
