/*
 * Exposes the internal upline-machine simulation to other assemblies: Initialize builds a
 * container, resolves the service and starts it with the caller's settings and a new model, and
 * the remaining members forward to that service.
 */
using System;
using System.Threading.Tasks;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.UplineMachine.Models;
using WELRORA.Mock.UplineMachine.Services;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.UplineMachine.ServiceUI
{
    /// <summary>
    /// Facade over the mock upline machine. It builds its own container and gives the service a
    /// new model on Initialize.
    /// </summary>
    public class MockUplineMachineServiceUi : IMockUplineMachineServiceUi
    {
        private IMockUplineMachineService _service;

        /// <summary>
        /// Must be called first, because _service is null until then and every forwarding member
        /// would throw a NullReferenceException.
        /// </summary>
        public void Initialize(MockUplineMachineSettings settings, IMainLoggerInterceptor logger)
        {
            var genericContainerBuilder = new GenericContainerBuilder();
            genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MockUplineMachineService, IMockUplineMachineService>();
            genericContainerBuilder.Build();
            _service = genericContainerBuilder.Resolve<IMockUplineMachineService>();
            // A new UplineMachineModel is passed on each call, so T6 starts again at 2 seconds.
            _service.Initialize(settings, new UplineMachineModel(), logger);
        }

        /// <summary>
        /// Returns the service's task unchanged, so awaiting it follows whatever completion the
        /// service gives.
        /// </summary>
        public Task OnSigmaReady(bool ready) => _service.OnSigmaReady(ready);

        public void AddOnBoardAvailableChangedHandler(EventHandler handler) => _service.AddOnBoardAvailableChangedHandler(handler);

        public void RemoveOnBoardAvailableChangedHandler(EventHandler handler) => _service.RemoveOnBoardAvailableChangedHandler(handler);

        public bool IsBoardAvailable() => _service.IsBoardAvailable();
    }
}
