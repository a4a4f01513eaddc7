using WELRORA.Communication.Protocol;

namespace WELRORA.AutoClamperProtocol.Protocol.Commands;

/// <summary>
/// Id: 769
/// Command the autoclamper for information about its state.
/// </summary>
internal record GetErrorInfoCommand : ProtocolCommand
{
    /// <summary>
    /// 0x301 is the 769 named in the summary. The version below is fixed at 1.0 for every instance.
    /// </summary>
    public override ushort CommandId { get; set; } = 0x301;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;
}

/// <summary>
/// Id: 514
/// Clamp the magazine cartridge.
/// </summary>
internal record ClampCommand : ProtocolCommand
{
    public override ushort CommandId { get; set; } = 0x202;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;
}

/// <summary>
/// Clears the error state of the clamper.
/// </summary>
internal record ClearErrorsCommand : ProtocolCommand
{
    /// <summary>
    /// 0x401 is 1025.
    /// </summary>
    public override ushort CommandId { get; set; } = 0x401;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;
}

/// <summary>
/// Aborts a on going movement of the clamper.
/// </summary>
internal record AbortMotionCommand : ProtocolCommand
{
    /// <summary>
    /// 0x402 is 1026, the id right after the clear errors command.
    /// </summary>
    public override ushort CommandId { get; set; } = 0x402;

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;
}
