using WELRORA.Communication.Protocol;

namespace WELRORA.AutoClamperProtocol.Protocol.Events;

/// <summary>
/// Event id: 256
/// Contains information about the error. This event is send when the server produces an error.
/// </summary>
internal record ReportErrorEvent : ProtocolEvent
{
    /// <summary>
    /// 0x100 is the 256 named in the summary. The setter lets this default be overwritten.
    /// </summary>
    public override ushort EventId { get; set; } = 0x100;

    /// <summary>
    /// Expression-bodied, so every instance reports version 1.0, and with no backing field these
    /// values take no part in record equality.
    /// </summary>
    public uint MajorVersion => 1;

    public uint MinorVersion => 0;

    /// <summary>
    /// Error id of the error.
    /// </summary>
    public short ErrorId { get; set; }

    /// <summary>
    /// Type of report. 
    /// 0: OnEntry 
    /// 1: OnExit 
    /// 25: OnYes 
    /// 26: OnNo 
    /// 27: OnAbort 
    /// 28: OnIgnore 
    /// 29: OnReset
    /// </summary>
    public byte ErrorReportType { get; set; }

    /// <summary>
    /// Parameters contains extra information about the error.
    /// </summary>
    public string Parameters { get; set; } = string.Empty;
}

/// <summary>
/// Event Id: 257
/// Information about the state of the device. This event is  send when the state changes.
/// </summary>
internal record PowerStateChangedEvent : ProtocolEvent
{
    public override ushort EventId { get; set; } = 0x101;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;

    /// <summary>
    /// True in case the device powers up, false otherwise.
    /// </summary>
    public bool IsOn { get; set; }
}

/// <summary>
/// Event Id: 258
/// Indicates the result of a homing operation.
/// </summary>
internal record HomingResultEvent : ProtocolEvent
{
    public override ushort   EventId { get; set; } = 0x102;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;

    /// <summary>
    /// True in case the clamper is successfully homed.
    /// </summary>
    public bool HomingResult { get; set; }
}

/// <summary>
/// Event Id: 513
/// Event that contains information about the clamper's status.
/// </summary>
internal record ErrorInfoEvent : ProtocolEvent
{
    /// <summary>
    /// 0x201 is the 513 named in the summary.
    /// </summary>
    public override ushort EventId {get; set; } = 0x201;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;
    
    /// <summary>
    /// Value that represents the clamper's state.
    /// 0x0000: No error.
    /// 0x0101: An error occurred while homing and clamper cannot clamp.
    /// Any other value: The clamper reports an error and needs a clear error command.
    /// </summary>
    public int ErrorStatus { get; set; }
}


/// <summary>
/// Event Id: 770
/// Information about the result of an unclamping process.
/// </summary>
internal record UnclampingResultEvent : ProtocolEvent
{
    /// <summary>
    /// 0x302 is the 770 named in the summary.
    /// </summary>
    public override ushort EventId {get; set; } = 0x302;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;

    public bool UnclampingResult { get; set; }
}

/// <summary>
/// Event message used to log information back to the main controller.
/// </summary>
internal record LogEvent : ProtocolEvent
{
    /// <summary>
    /// No initializer, so the id stays 0 until the sender assigns one; the other events each start
    /// with a fixed id.
    /// </summary>
    public override ushort EventId {get; set; }

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;

    /// <summary>
    /// The severity level of the log event.
    /// </summary>
    public byte LogType { get; set; }

    /// <summary>
    /// May be null, unlike Parameters in ReportErrorEvent, which starts as an empty string.
    /// </summary>
    public string? Message { get; set; }
}
