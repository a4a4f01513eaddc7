/*
 * Names the states of the SECS-I block-transfer protocol: idle, line control, receiving, sending,
 * and completion. Each top-level state has its own enum of substeps. The receive and transaction
 * enums list the checks applied to an incoming block in order, from length byte and checksum
 * through duplicate, primary or secondary, and last-block tests. This STATE_RECEIVE is separate
 * from the HSMS enum of the same name because they sit in different namespaces.
 */
namespace Alraro.Talranix.SecsLib.Communication.Secs1.Enums
{
    public enum STATE_BTP
    {
        IDLE = 0,
        LINE_CONTROL = 1,
        RECEIVE = 2,
        SEND = 3,
        COMPLETION = 4,
    }

    public enum STATE_COMPLETION
    {
        SEND = 0,
        RECEIVE = 1,
    }

    public enum STATE_COMPLETION_RECEIVE
    {
        LISTEN = 0,
    }

    public enum STATE_COMPLETION_SEND
    {
        LISTEN = 0,
        IS_ACK = 1,
    }

    public enum STATE_IDLE
    {
        SEND_REQUEST = 0,
        LISTEN = 1,
        IS_ENQ = 2,
    }

    public enum STATE_LINE_CONTROL
    {
        SEND_ENQ = 0,
        LISTEN = 1,
        SLAVE_AND_ENQ = 2,
        SEND_EOT = 3,
        TRIES = 4,
        EOT = 5,
    }

    public enum STATE_RECEIVE
    {
        LISTEN = 0,
        WAIT_FOR_LENGTH_BYTE = 1,
        CHECK_LENGTH_BYTE = 2,
        CHAR_RECEIVED = 3,
        DONE = 4,
        CHECKSUM_OK = 5,
        BLOCK_RECEIVED = 6,
    }

    public enum STATE_TRANSACTION
    {
        BLOCK_RECEIVE = 0,
        MESSAGE_SEND = 1,
    }

    public enum STATE_TRANSACTION_BLOCK_RECEIVE
    {
        BLOCK_RECEIVED = 0,
        IS_KNOWN_DEVICE = 1,
        IS_DUPLICATE = 2,
        IS_EXPECTED_BLOCK = 3,
        IS_PRIMARY = 4,
        IS_SECONDARY = 5,
        IS_FIRST_BLOCK_PRIMARY = 6,
        IS_FIRST_BLOCK_SECONDARY = 7,
        IS_W_BIT_SET = 8,
        IS_LAST_BLOCK = 9,
        BlOCK_ERROR = 10,
    }
}
