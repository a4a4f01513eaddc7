/*
 * Internal contract that pairs a callback registration with a handler for each incoming message
 * kind. The handlers take decoded event records, or four strings for identification, and pass the
 * data on to the matching registered callback.
 */
using System;

using WELRORA.AutoClamperProtocol.Protocol.Events;

namespace WELRORA.AutoClamperProtocol.Services
{
  internal interface IAutoClamperProtocolEventHandler
  {
    /// <summary>
    /// Identification registration exists only here and not on the public UI interface.
    /// </summary>
    void RegisterCallbackIdentificationMessage(Action<string, string, string, string> callback);
    void RegisterCallbackLogEvent(Action<byte, string> callback);
    void RegisterCallbackReportErrorEvent(Action<short, byte, string> callback);
    void RegisterCallbackPowerStateChangedEvent(Action<bool> callback);
    void RegisterCallbackErrorInfoEvent(Action<int> callback);
    void RegisterCallbackHomingResultEvent(Action<bool> callback);
    void RegisterCallbackClampingResultEvent(Action<bool> callback);
    void RegisterCallbackUnclampingResultEvent(Action<bool> callback);

    /// <summary>
    /// The arguments come in the order company, model, serial number, software version. This is the
    /// same order as the service's device getters.
    /// </summary>
    void HandleIdentificationMessage(string deviceCompany, string deviceModel, string deviceSerialNumber, string deviceSoftwareVersion);
    void HandleLogEvent(LogEvent evt);
    void HandleReportErrorEvent(ReportErrorEvent evt);
    void HandlePowerStateChangedEvent(PowerStateChangedEvent evt);
    void HandleErrorInfoEvent(ErrorInfoEvent evt);
    void HandleHomingResultEvent(HomingResultEvent evt);
    void HandleClampingResultEvent(ClampingResultEvent evt);
    void HandleUnclampingResultEvent(UnclampingResultEvent evt);
  }
}
