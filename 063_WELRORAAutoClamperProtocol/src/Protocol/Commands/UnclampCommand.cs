/*
 * Defines the unclamp command, version 1.0. Its constructor takes the ID from the command enum,
 * and it carries a single target position parameter.
 */
using WELRORA.Communication.Protocol;
using WELRORA.Communication.Protocol.Attributes;

namespace WELRORA.AutoClamperProtocol.Protocol.Commands
{
  [CommandVersioning(MajorVersion = 1, MinorVersion = 0)]
  internal record UnclampCommand : ProtocolCommand
  {
    /// <summary>
    /// The public setter lets a caller replace the constructor's ID.
    /// </summary>
    public override ushort CommandId
    {
      get => mCommandId;
      set => mCommandId = value;
    }

    public UnclampCommand() : base()
    {
      mCommandId = (ushort)AutoClamperProtocolCommands.Unclamp;
    }

    public uint MajorVersion => 1;

    public uint MinorVersion => 0;

    /// <summary>
    /// Sent as parameter 0x01 of type UInt32. The value stays 0 unless the caller sets it.
    /// </summary>
    [CommandParameter(0x01, CommandParameterDataType.UInt32)]
    public uint TargetPosition
    {
      get => mTargetPosition;
      set => mTargetPosition = value;
    }

    //
    // Private Members
    //
    private ushort mCommandId;
    private uint mTargetPosition;
  }
}
