/*
 * Defines the power-off command as a protocol command with no parameters. Its constructor takes
 * the ID from the command enum.
 */
using WELRORA.Communication.Protocol;
using WELRORA.Communication.Protocol.Attributes;

namespace WELRORA.AutoClamperProtocol.Protocol.Commands
{
  [CommandVersioning(MajorVersion = 1, MinorVersion = 0)]
  internal record PowerOffCommand : ProtocolCommand
  {
    /// <summary>
    /// The setter is public, so the ID set in the constructor can be replaced later.
    /// </summary>
    public override ushort CommandId
    {
      get => mCommandId;
      set => mCommandId = value;
    }

    public PowerOffCommand() : base()
    {
      mCommandId = (ushort)AutoClamperProtocolCommands.PowerOff;
    }

    /// <summary>
    /// Repeats the 1.0 version given by the attribute on the record.
    /// </summary>
    public uint MajorVersion => 1;

    public uint MinorVersion => 0;

    //
    // Private Members
    //
    private ushort mCommandId;
  }
}
