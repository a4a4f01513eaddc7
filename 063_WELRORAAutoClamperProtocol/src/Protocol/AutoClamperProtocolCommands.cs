/*
 * Gives each command the 16-bit ID that the command records cast into their CommandId.
 */
namespace WELRORA.AutoClamperProtocol.Protocol
{
  public enum AutoClamperProtocolCommands
  {
    PowerOn = 0x0101,
    PowerOff = 0x0201,
    GetErrorInfo = 0x0301,
    ClearErrors = 0x0401,
    Home = 0x0102,
    Clamp = 0x0202,
    Unclamp = 0x0302,
    AbortMotion = 0x0402,
  }
}
