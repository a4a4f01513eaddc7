/*
 * Exposes the internal downline-machine simulation to other assemblies: Initialize resolves the
 * service from a container it builds itself and hands it a new model, and every other member
 * forwards to that service unchanged.
 */
using System;
using WELRORA.Mock.DownlineMachine.Models;
using WELRORA.Mock.DownlineMachine.Services;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.DownlineMachine.ServiceUI
{
    /// <summary>
    /// Facade over the mock downline machine. It builds its own container and gives the service a
    /// new model on Initialize; the machine starts not ready.
    /// </summary>
    public class MockDownlineMachineServiceUi : IMockDownlineMachineServiceUi
    {
        private IMockDownlineMachineService _service;

        /// <summary>
        /// Must run before any other member, because _service stays null until then and each
        /// forwarding member would throw a NullReferenceException.
        /// </summary>
        public void Initialize(IMainLoggerInterceptor logger)
        {
            var genericContainerBuilder = new GenericContainerBuilder();
            genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MockDownlineMachineService, IMockDownlineMachineService>();
            genericContainerBuilder.Build();
            _service = genericContainerBuilder.Resolve<IMockDownlineMachineService>();
            // Each call passes a new DownlineMachineModel, so its timings start again at T2 = 1,
            // T8 = 1 and T9 = 2 seconds.
            _service.Initialize(new DownlineMachineModel(), logger);
        }

        public void OnSigmaHasBoardAvailable(bool boardAvailable) => _service.OnSigmaHasBoardAvailable(boardAvailable);

        public void OnSigmaHasFailedBoardAvailable(bool value) => _service.OnSigmaHasFailedBoardAvailable(value);

        public void AddOnMachineIsReadyChangedHandler(EventHandler handler) => _service.AddOnMachineIsReadyChangedHandler(handler);

        public void RemoveOnMachineIsReadyChangedHandler(EventHandler handler) => _service.RemoveOnMachineIsReadyChangedHandler(handler);

        public bool IsReady() => _service.IsReady();
    }
}
