/*
 * Declares the enums shared by the communication layer. They select the SECS-I or HSMS transport
 * and the active or passive HSMS mode, index header fields, and name the connection and receive
 * states.
 */
namespace Alraro.Talranix.SecsLib.Communication
{
    public enum SecsCommType
    {
        Secs1 = 0,
        Hsms = 1,
    }
}

namespace Alraro.Talranix.SecsLib.Communication.Hsms.Enums
{
    public enum ConnectMode
    {
        ACTIVE = 0,
        PASSIVE = 1,
    }

    public enum MessageHeaderTypes
    {
        /// <summary>
        /// These values are byte offsets into the 10-byte header. STYPE 5 and SYSTEM_BYTES 6 match
        /// the positions the control-message classes write.
        /// </summary>
        SESSION_ID = 0,
        STREAM = 2,
        FUNCTION = 3,
        PTYPE = 4,
        STYPE = 5,
        SYSTEM_BYTES = 6,
    }

    public enum PType
    {
        SECS_II_ENCODING = 0,
    }

    public enum STATE_MAIN
    {
        NOT_CONNECTED = 0,
        WAIT_FOR_CLIENT = 1,
        CONNECTED = 2,
        NOT_SELECTED = 3,
        SELECTED = 4,
    }

    public enum STATE_RECEIVE
    {
        /// <summary>
        /// The receive stages follow the HSMS frame order: the length bytes, then the header, then
        /// the message body.
        /// </summary>
        LENGTH_BYTE = 0,
        MESSAGE_HEADER = 1,
        MESSAGE = 2,
    }

    /// <summary>
    /// These values match the type byte that the control-message classes write at header offset 5.
    /// DATA is an alias of DATA_MESSAGE, value 0.
    /// </summary>
    public enum STypes
    {
        DATA_MESSAGE = 0,
        DATA = DATA_MESSAGE,
        SELECT_REQ = 1,
        SELECT_RSP = 2,
        LINKTEST_REQ = 5,
        LINKTEST_RSP = 6,
        REJECT_REQ = 8,
        SEPERATE_REQ = 9,
    }
}
