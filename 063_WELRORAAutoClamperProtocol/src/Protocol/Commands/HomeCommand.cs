/*
 * Defines the home command as a protocol command with no parameters. Its constructor takes the ID
 * from the command enum.
 */
using WELRORA.Communication.Protocol;
using WELRORA.Communication.Protocol.Attributes;

namespace WELRORA.AutoClamperProtocol.Protocol.Commands
{
  [CommandVersioning(MajorVersion = 1, MinorVersion = 0)]
  internal record HomeCommand : ProtocolCommand
  {
    public override ushort CommandId
    {
      get => mCommandId;
      set => mCommandId = value;
    }

    public HomeCommand() : base()
    {
      mCommandId = (ushort)AutoClamperProtocolCommands.Home;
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
