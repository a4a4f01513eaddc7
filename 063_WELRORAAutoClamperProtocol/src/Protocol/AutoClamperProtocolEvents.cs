/*
 * Lists the event kinds with their numeric IDs. Some values equal command IDs, such as 0x0102.
 */
namespace WELRORA.AutoClamperProtocol.Protocol
{
  public enum AutoClamperProtocolEvents
  {
    Log = 0x0000,
    ReportError = 0x0100,
    PowerStateChanged = 0x0101,
    ErrorInfo = 0x0201,
    HomingResult = 0x0102,
    ClampingResult = 0x0202,
    UnclampingResult = 0x0302,
  }
}
