/*
 * Public contract for the mock digital I/O front end. It exposes the two simulated neighbouring
 * machines, needs Initialize with settings and a logger before use, and adds pin lists and a way
 * to set an input from outside.
 */
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.DownlineMachine.ServiceUI;
using WELRORA.Mock.UplineMachine.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.DigitalIo.ServiceUI;

public interface IMockDigitalIoServiceUi : IDigitalIOProvider, IIOProvider
{
    ServiceIds ServiceId { get; }

    IMockDownlineMachineServiceUi DownlineMachine { get; }

    IMockUplineMachineServiceUi UplineMachine { get; }

    void Initialize(MockDigitalIoServiceSettings settings, IMainLoggerInterceptor logger);

    List<DigitalInputProviderPin> GetDigitalInputProviderPins();

    List<DigitalOutputProviderPin> GetDigitalOutputProviderPins();

    void WriteDigitalInput(int i, bool value);
}
