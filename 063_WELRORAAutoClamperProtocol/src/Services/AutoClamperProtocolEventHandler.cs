/*
 * Holds one callback per device event and forwards each decoded event's fields to it. The Register
 * methods overwrite a field, so the last registration wins and passing null clears it. The Handle
 * methods, called by the protocol service, use null-conditional invokes, so an event with no
 * registered callback is dropped. Callbacks run on the caller's thread: identification on the
 * receive path, all other events on the service's background queue loop.
 */
using System;
using WELRORA.AutoClamperProtocol.Protocol.Events;

namespace WELRORA.AutoClamperProtocol.Services;

internal class AutoClamperProtocolEventHandler : IAutoClamperProtocolEventHandler
{
    /// <summary>
    /// Each field is null until its matching Register method is called.
    /// </summary>
    private Action<string, string, string, string> _onIdentificationMessage;
    private Action<byte, string> _onLogEvent;
    private Action<short, byte, string> _onReportErrorEvent;
    private Action<bool> _onPowerStateChangedEvent;
    private Action<int> _onErrorInfoEvent;
    private Action<bool> _onHomingResultEvent;
    private Action<bool> _onClampingResultEvent;
    private Action<bool> _onUnclampingResultEvent;

    public void RegisterCallbackIdentificationMessage(Action<string, string, string, string> callback)
    {
        _onIdentificationMessage = callback;
    }

    public void RegisterCallbackLogEvent(Action<byte, string> callback)
    {
        _onLogEvent = callback;
    }

    public void RegisterCallbackReportErrorEvent(Action<short, byte, string> callback)
    {
        _onReportErrorEvent = callback;
    }

    public void RegisterCallbackPowerStateChangedEvent(Action<bool> callback)
    {
        _onPowerStateChangedEvent = callback;
    }

    public void RegisterCallbackErrorInfoEvent(Action<int> callback)
    {
        _onErrorInfoEvent = callback;
    }

    public void RegisterCallbackHomingResultEvent(Action<bool> callback)
    {
        _onHomingResultEvent = callback;
    }

    public void RegisterCallbackClampingResultEvent(Action<bool> callback)
    {
        _onClampingResultEvent = callback;
    }

    public void RegisterCallbackUnclampingResultEvent(Action<bool> callback)
    {
        _onUnclampingResultEvent = callback;
    }

    /// <summary>
    /// Receives the four fields the service split from the identification reply, in the order
    /// company, model, serial number, software version.
    /// </summary>
    public void HandleIdentificationMessage(string deviceCompany, string deviceModel, string deviceSerialNumber,
        string deviceSoftwareVersion)
    {
        _onIdentificationMessage?.Invoke(deviceCompany, deviceModel, deviceSerialNumber, deviceSoftwareVersion);
    }

    public void HandleLogEvent(LogEvent evt)
    {
        _onLogEvent?.Invoke(evt.LogType, evt.Message);
    }

    /// <summary>
    /// Passes the error id, report type and parameter text in the order the Action&lt;short, byte,
    /// string&gt; callback expects.
    /// </summary>
    public void HandleReportErrorEvent(ReportErrorEvent evt)
    {
        _onReportErrorEvent?.Invoke(evt.ErrorId, evt.ErrorReportType, evt.Parameters);
    }

    public void HandlePowerStateChangedEvent(PowerStateChangedEvent evt)
    {
        _onPowerStateChangedEvent?.Invoke(evt.IsOn);
    }

    public void HandleErrorInfoEvent(ErrorInfoEvent evt)
    {
        _onErrorInfoEvent?.Invoke(evt.ErrorStatus);
    }

    public void HandleHomingResultEvent(HomingResultEvent evt)
    {
        _onHomingResultEvent?.Invoke(evt.HomingResult);
    }

    public void HandleClampingResultEvent(ClampingResultEvent evt)
    {
        _onClampingResultEvent?.Invoke(evt.ClampingResult);
    }

    public void HandleUnclampingResultEvent(UnclampingResultEvent evt)
    {
        _onUnclampingResultEvent?.Invoke(evt.UnclampingResult);
    }
}
