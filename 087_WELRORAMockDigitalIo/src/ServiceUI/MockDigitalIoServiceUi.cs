/*
 * Public facade over the internal mock digital I/O service. Initialize builds a private container,
 * resolves the two machines and the service, and initializes them in that order. It then
 * subscribes to the service's input-change event. Every other member forwards to the service, and
 * input changes are re-raised through AnyDigitalInputChanged.
 */
using System;
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.DigitalIo.Bootstrapper;
using WELRORA.Mock.DigitalIo.Services;
using WELRORA.Mock.DownlineMachine.ServiceUI;
using WELRORA.Mock.UplineMachine.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.DigitalIo.ServiceUI;

public class MockDigitalIoServiceUi : IMockDigitalIoServiceUi, IDigitalIOProvider, IIOProvider
{
    /// <summary>
    /// Set only by Initialize, and every forwarding member dereferences it, so Initialize must run
    /// first.
    /// </summary>
    private IMockDigitalIoService _mockDigitalIo;

    private IMockDownlineMachineServiceUi _downlineMachine;

    private IMockUplineMachineServiceUi _uplineMachine;

    public ServiceIds ServiceId => ServiceIds.MockDigitalIo;

    public string TypeName => "IMockDigitalIoServiceUi";

    public event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;

    public IMockDownlineMachineServiceUi DownlineMachine => _downlineMachine;

    public IMockUplineMachineServiceUi UplineMachine => _uplineMachine;

    public void Initialize(MockDigitalIoServiceSettings settings, IMainLoggerInterceptor logger)
    {
        // Each call builds a fresh container, so calling Initialize again replaces the machines
        // and the service with new instances from that container.
        var genericContainerBuilder = new MockDigitalIoContainer().Bootstrap();
        genericContainerBuilder.Build();
        _uplineMachine = genericContainerBuilder.Resolve<IMockUplineMachineServiceUi>();
        _downlineMachine = genericContainerBuilder.Resolve<IMockDownlineMachineServiceUi>();
        // The machines are initialized before the service because, when SMEMA simulation is on,
        // the service reads their current state and subscribes to their events during its own
        // Initialize.
        _uplineMachine.Initialize(settings.UplineMachineSettings, logger);
        _downlineMachine.Initialize(logger);
        _mockDigitalIo = genericContainerBuilder.Resolve<IMockDigitalIoService>();
        _mockDigitalIo.Initialize(settings, logger, UplineMachine, _downlineMachine);
        // Removing before adding keeps a single subscription of this handler on the service.
        _mockDigitalIo.RemoveOnDigitalInputChangedHandler(OnDigitalInputChanged);
        _mockDigitalIo.AddOnDigitalInputChangedHandler(OnDigitalInputChanged);
    }

    public List<DigitalInputProviderPin> GetDigitalInputProviderPins()
    {
        return _mockDigitalIo.GetDigitalInputProviderPins();
    }

    public List<DigitalOutputProviderPin> GetDigitalOutputProviderPins()
    {
        return _mockDigitalIo.GetDigitalOutputProviderPins();
    }

    public void WriteDigitalInput(int i, bool value)
    {
        _mockDigitalIo.WriteDigitalInput(i, value);
    }

    private void OnDigitalInputChanged(object sender, DigitalInputChangedEventArgs e)
    {
        // Passes the original sender, which is the inner service, not this facade.
        this.AnyDigitalInputChanged?.Invoke(sender, e);
    }

    public void WriteDigitalOutput(int i, bool set)
    {
        _mockDigitalIo.WriteDigitalOutput(i, set);
    }

    public bool ReadDigitalInput(int i)
    {
        return _mockDigitalIo.ReadDigitalInput(i);
    }

    /// <summary>
    /// Returns the service's newly built list, so changing it does not add or remove the service's
    /// pins.
    /// </summary>
    public List<IDigitalInput> GetAllInputs()
    {
        return _mockDigitalIo.GetAllInputs();
    }

    public List<IDigitalOutput> GetAllOutputs()
    {
        return _mockDigitalIo.GetAllOutputs();
    }

    public IDigitalInput GetInputPortByPinDescription(string pinDescription)
    {
        return _mockDigitalIo.GetInputPortByPinDescription(pinDescription);
    }

    public IDigitalOutput GetOutputPortByPinDescription(string pinDescription)
    {
        return _mockDigitalIo.GetOutputPortByPinDescription(pinDescription);
    }
}
