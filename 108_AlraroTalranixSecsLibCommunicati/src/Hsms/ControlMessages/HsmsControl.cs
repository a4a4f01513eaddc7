/*
 * Builds HSMS control messages by filling the 10-byte header. Bytes 0 and 1 are 0xFFFF, byte 5 is
 * the session type, and bytes 6 to 9 are the system bytes. Request types write a caller-supplied
 * transaction id big-endian into bytes 6 to 9. Response and reject types copy the header of the
 * message they answer, so the session id and system bytes match the original, and then overwrite
 * the status or reason byte and the type byte.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alraro.Talranix.SecsLib.Communication.Hsms.ControlMessages
{
    /// <summary>
    /// The indexed writes assume the inherited header list already holds at least ten entries.
    /// Otherwise List&lt;byte&gt; throws ArgumentOutOfRangeException.
    /// </summary>
    class LinktestReq : HsmsControlMessage
    {
        public LinktestReq(uint transactionId)
        {
            messageHeader[0] = 255;
            messageHeader[1] = 255;
            messageHeader[2] = 0x00;
            messageHeader[3] = 0x00;
            messageHeader[4] = 0;
            messageHeader[5] = 5;   // linktest request 0x05
            // The transaction id is stored big-endian. For example, 0x01020304 becomes bytes 01 02
            // 03 04 at indexes 6 to 9.
            messageHeader[6] = (byte)(transactionId >> 24);
            messageHeader[7] = (byte)(transactionId >> 16);
            messageHeader[8] = (byte)(transactionId >> 8);
            messageHeader[9] = (byte)(transactionId);
        }
    }

    class LinktestRsp : HsmsControlMessage
    {
        /// <summary>
        /// Copying the request header keeps its system bytes, which lets the peer match this
        /// response to its linktest request.
        /// </summary>
        public LinktestRsp(HsmsMessage requestMessage)
            : base()
        {
            messageHeader.Clear();
            messageHeader.AddRange(requestMessage.MessageHeader);
            
            messageHeader[5] = 6;   // linktest rsp
        }
    }

    /// <summary>
    /// Starts from the header of the rejected message. reasonCode is written into byte 3.
    /// </summary>
    class RejectReq : HsmsControlMessage
    {
        public RejectReq(HsmsMessage rejectedMessage, byte reasonCode)
            : base()
        {
            messageHeader = new System.Collections.Generic.List<byte>();
            messageHeader.AddRange(rejectedMessage.MessageHeader);

            messageHeader[3] = reasonCode;
            messageHeader[5] = 8;   // reject request 0x08
        }
    }
    class SelectReq : HsmsControlMessage
    {
        public SelectReq(uint transactionId)
        {
            messageHeader[0] = 255;
            messageHeader[1] = 255;
            messageHeader[2] = 0x00;
            messageHeader[3] = 0x00;
            messageHeader[4] = 0;
            messageHeader[5] = 1;   // select request 0x01
            messageHeader[6] = (byte)(transactionId >> 24);
            messageHeader[7] = (byte)(transactionId >> 16);
            messageHeader[8] = (byte)(transactionId >> 8);
            messageHeader[9] = (byte)(transactionId);
        }
    }

    /// <summary>
    /// Only the low byte of selectStatus is stored in header byte 3. For example, 0x102 is written
    /// as 0x02.
    /// </summary>
    class SelectRsp : HsmsControlMessage
    {
        public SelectRsp(HsmsMessage requestMessage, uint selectStatus)
            : base()
        {
            messageHeader.Clear();
            messageHeader.AddRange(requestMessage.MessageHeader);

            messageHeader[3] = (byte)selectStatus;
            messageHeader[5] = 2;   // setelect rsp = 2
        }
    }

    /// <summary>
    /// These values are the ones passed as selectStatus to SelectRsp. 0 means success, and values 1
    /// to 3 give the reason a select failed.
    /// </summary>
    enum SelectStatus
    {
        SUCCESSFUL = 0,
        ALREADY_ACTIVE,
        CONNECTION_NOT_READY,
        CONNECT_EXHAUST
    }

    class SeperateReq : HsmsControlMessage
    {
        public SeperateReq(uint transactionId)
        {
            messageHeader[0] = 255;
            messageHeader[1] = 255;
            messageHeader[2] = 0x00;
            messageHeader[3] = 0x00;
            messageHeader[4] = 0;
            messageHeader[5] = 9;   // seperate request 0x09
            messageHeader[6] = (byte)(transactionId >> 24);
            messageHeader[7] = (byte)(transactionId >> 16);
            messageHeader[8] = (byte)(transactionId >> 8);
            messageHeader[9] = (byte)(transactionId);
        }
    }
}
