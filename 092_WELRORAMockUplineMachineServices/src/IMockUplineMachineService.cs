using System;
using System.Threading.Tasks;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.UplineMachine.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.UplineMachine.Services
{
    /// <summary>
    /// The simulated upline machine: it offers boards and puts one onto this machine when this
    /// machine signals ready. Initialize must come before every other call.
    /// </summary>
    internal interface IMockUplineMachineService
    {
        void Initialize(MockUplineMachineSettings settings, UplineMachineModel model, IMainLoggerInterceptor logger);

        Task OnSigmaReady(bool ready);

        void AddOnSigmaReadyChangedHandler(EventHandler handler);

        void RemoveOnSigmaReadyChangedHandler(EventHandler handler);

        void AddOnBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnBoardAvailableChangedHandler(EventHandler handler);

        void SetBoardAvailable(bool isBoardAvailable);

        bool IsBoardAvailable();

        bool IsSigmaReady();
    }
}
