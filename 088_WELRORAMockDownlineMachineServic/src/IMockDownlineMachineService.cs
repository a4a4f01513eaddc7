using System;
using WELRORA.Mock.DownlineMachine.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.DownlineMachine.Services
{
    /// <summary>
    /// The simulated downline machine: it becomes ready to take a board this machine offers and
    /// processes it after the board has left. Initialize must come before every other call.
    /// </summary>
    internal interface IMockDownlineMachineService
    {
        void Initialize(DownlineMachineModel model, IMainLoggerInterceptor logger);

        void OnSigmaHasBoardAvailable(bool boardAvailable);

        void OnSigmaHasFailedBoardAvailable(bool value);

        void AddOnMachineIsReadyChangedHandler(EventHandler handler);

        void RemoveOnMachineIsReadyChangedHandler(EventHandler handler);

        void AddOnHasBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnHasBoardAvailableChangedHandler(EventHandler handler);

        void AddOnHasFailedBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnHasFailedBoardAvailableChangedHandler(EventHandler handler);

        bool IsReady();

        bool HasBoardAvailable();

        bool HasFailedBoardAvailable();

        void SetIsReady(bool isReady);
    }
}
