/*
 * Simulates eight digital inputs and eight digital outputs in memory and, when SMEMA simulation is
 * enabled, links some pins to the mock upline and downline machines. Initialize creates the pins
 * and, if simulation is enabled, subscribes to machine events. Machine state changes are copied
 * into input 0 (downline ready) and input 1 (upline board available) and raised as input-change
 * events. Writes to outputs 0, 1 and 2 are forwarded to the machines. Reads, writes and lookups
 * use the pin lists built by Initialize, so it must be called first.
 */
using System;
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.Mock.DownlineMachine.ServiceUI;
using WELRORA.Mock.UplineMachine.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Mock.DigitalIo.Services;

internal class MockDigitalIoService : IMockDigitalIoService, IDigitalIOProvider, IIOProvider
{
    private const int NrOfDigitalInputs = 8;

    private const int NrOfDigitalOutputs = 8;

    private const int IndexDownlineMachineIsReady = 0;

    private const int IndexUplineMachineHasBoardAvailable = 1;

    private MockDigitalIoServiceSettings _settings;

    private List<DigitalInputProviderPin> _digitalInputs;

    private List<DigitalOutputProviderPin> _digitalOutputs;

    private IMockUplineMachineServiceUi _uplineMachine;

    private IMockDownlineMachineServiceUi _downlineMachine;

    private IMainLoggerInterceptor _logger;

    public event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;

    public string TypeName => GetType().Name;

    public void Initialize(MockDigitalIoServiceSettings settings, IMainLoggerInterceptor logger, IMockUplineMachineServiceUi uplineMachine, IMockDownlineMachineServiceUi downlineMachine)
    {
        _settings = settings;
        _logger = logger;
        _uplineMachine = uplineMachine;
        _downlineMachine = downlineMachine;
        _digitalInputs = new List<DigitalInputProviderPin>();
        // Pins are numbered from 0 but described from 1: index 0 becomes "I1" and index 7 becomes
        // "I8"; outputs likewise get "O1" to "O8".
        for (var i = 0; i < 8; i++)
        {
            _digitalInputs.Add(new DigitalInputProviderPin(this, i)
            {
                Description = $"I{1 + i}"
            });
        }

        _digitalOutputs = new List<DigitalOutputProviderPin>();
        for (var j = 0; j < 8; j++)
        {
            _digitalOutputs.Add(new DigitalOutputProviderPin(this, j)
            {
                Description = $"O{1 + j}"
            });
        }

        if (_settings.ShouldSimulateSmema)
        {
            SetupSmemaSimulation();
        }
    }

    public void AddOnDigitalInputChangedHandler(EventHandler<DigitalInputChangedEventArgs> handler)
    {
        AnyDigitalInputChanged += handler;
    }

    public void RemoveOnDigitalInputChangedHandler(EventHandler<DigitalInputChangedEventArgs> handler)
    {
        AnyDigitalInputChanged -= handler;
    }

    public List<DigitalInputProviderPin> GetDigitalInputProviderPins()
    {
        // Returns a new list each time, so callers cannot add or remove pins, though the pin
        // objects themselves are shared.
        var list = new List<DigitalInputProviderPin>();
        list.AddRange(_digitalInputs);
        return list;
    }

    public List<DigitalOutputProviderPin> GetDigitalOutputProviderPins()
    {
        var list = new List<DigitalOutputProviderPin>();
        list.AddRange(_digitalOutputs);
        return list;
    }

    private void SetupSmemaSimulation()
    {
        // Removing before adding keeps one subscription per handler if Initialize runs more than
        // once.
        _uplineMachine.RemoveOnBoardAvailableChangedHandler(OnUplineMachineHasBoardAvailable);
        _uplineMachine.AddOnBoardAvailableChangedHandler(OnUplineMachineHasBoardAvailable);
        // Seeds the inputs from the machines' current state without raising an input-change event.
        _digitalInputs[1].Value = _uplineMachine.IsBoardAvailable();
        _downlineMachine.RemoveOnMachineIsReadyChangedHandler(OnDownlineMachineReadyChanged);
        _downlineMachine.AddOnMachineIsReadyChangedHandler(OnDownlineMachineReadyChanged);
        _digitalInputs[0].Value = _downlineMachine.IsReady();
    }

    private void OnDownlineMachineReadyChanged(object sender, EventArgs e)
    {
        var flag = _downlineMachine.IsReady();
        _logger.Logger.Information($"DigitalInputs[{0}].Value = {flag}");
        // Stores the value and then raises the event, even if the state did not change.
        _digitalInputs[0].Value = flag;
        OnDigitalInputChanged(0, flag);
    }

    private void OnUplineMachineHasBoardAvailable(object sender, EventArgs e)
    {
        var flag = _uplineMachine.IsBoardAvailable();
        _logger.Logger.Information($"DigitalInputs[{1}].Value = {flag}");
        _digitalInputs[1].Value = flag;
        OnDigitalInputChanged(1, flag);
    }

    private void OnDigitalInputChanged(int index, bool value)
    {
        try
        {
            // Subscriber exceptions are caught and passed to Utils.HandleException, so a failing
            // handler does not propagate back into the machine's event or to the caller of
            // WriteDigitalInput.
            this.AnyDigitalInputChanged?.Invoke(this, new DigitalInputChangedEventArgs(index, value));
        }
        catch (Exception ex)
        {
            Utils.HandleException(ex, false);
        }
    }

    public void WriteDigitalOutput(int i, bool value)
    {
        // An index outside 0 to 7 throws from the list indexer before anything is forwarded.
        _digitalOutputs[i].Value = value;
        if (!_settings.ShouldSimulateSmema)
        {
            return;
        }

        // Only outputs 0, 1 and 2 reach the machines. Output 0 signals readiness to the upline
        // machine, and outputs 1 and 2 signal board available and failed board available to the
        // downline machine. Outputs 3 to 7 are only stored.
        switch (i)
        {
            case 0:
                // The upline call returns an awaitable, and GetResult blocks this thread until it
                // completes, rethrowing any failure to the caller.
                _uplineMachine.OnSigmaReady(value).GetAwaiter().GetResult();
                break;
            case 1:
                _downlineMachine.OnSigmaHasBoardAvailable(value);
                break;
            case 2:
                _downlineMachine.OnSigmaHasFailedBoardAvailable(value);
                break;
        }
    }

    public void WriteDigitalInput(int i, bool value)
    {
        // Lets the UI set an input directly; the event is raised even when the value is unchanged.
        _digitalInputs[i].Value = value;
        OnDigitalInputChanged(i, value);
    }

    public bool ReadDigitalInput(int i)
    {
        return _digitalInputs[i].Value;
    }

    public List<IDigitalInput> GetAllInputs()
    {
        var list = new List<IDigitalInput>();
        list.AddRange(_digitalInputs);
        return list;
    }

    public List<IDigitalOutput> GetAllOutputs()
    {
        var list = new List<IDigitalOutput>();
        list.AddRange(_digitalOutputs);
        return list;
    }

    public IDigitalInput GetInputPortByPinDescription(string pinDescription)
    {
        // A null or empty description, or one not starting with "I", gives null without a lookup;
        // lookup errors are logged and also give null.
        if (string.IsNullOrEmpty(pinDescription))
        {
            return null;
        }

        if (!pinDescription.StartsWith("I"))
        {
            return null;
        }

        try
        {
            return DigitalInputProviderPin.GetInputPortByPinDescription(TypeName, _digitalInputs, pinDescription);
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex.Message);
        }

        return null;
    }

    public IDigitalOutput GetOutputPortByPinDescription(string pinDescription)
    {
        if (string.IsNullOrEmpty(pinDescription))
        {
            return null;
        }

        if (!pinDescription.StartsWith("O"))
        {
            return null;
        }

        try
        {
            // Mirrors the input lookup with the "O" prefix; errors are logged and null is
            // returned.
            return DigitalOutputProviderPin.GetOutputPortByPinDescription(nameof(IMockDigitalIoServiceUi), _digitalOutputs, pinDescription);
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex.Message);
        }

        return null;
    }
}
