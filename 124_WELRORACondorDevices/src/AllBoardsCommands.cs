/*
 * Byte command codes common to every board, numbered 0xE0 through 0xE3.
 */
namespace WELRORA.CondorDevices
{
	public enum AllBoardsCommands : byte
	{
		CTRL_TYPE = 0xE0,
		CTRL_VERS = 0xE1,
		CTRL_DATE = 0xE2,
		CTRL_ADDR = 0xE3
	}
}
