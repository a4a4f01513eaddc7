/*
 * Internal contract of the simulated digital I/O. Initialize wires it to the settings, the logger
 * and the two mock machines, and it must be called before any pin access. Input-change subscribers
 * are added and removed through explicit methods rather than through the event directly.
 */
using System;
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.DownlineMachine.ServiceUI;
using WELRORA.Mock.UplineMachine.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.DigitalIo.Services;

internal interface IMockDigitalIoService : IDigitalIOProvider, IIOProvider
{
    void Initialize(MockDigitalIoServiceSettings settings, IMainLoggerInterceptor logger, IMockUplineMachineServiceUi uplineMachine, IMockDownlineMachineServiceUi downlineMachine);

    void AddOnDigitalInputChangedHandler(EventHandler<DigitalInputChangedEventArgs> handler);

    void RemoveOnDigitalInputChangedHandler(EventHandler<DigitalInputChangedEventArgs> handler);

    List<DigitalInputProviderPin> GetDigitalInputProviderPins();

    List<DigitalOutputProviderPin> GetDigitalOutputProviderPins();

    void WriteDigitalInput(int i, bool value);
}
