/*
 * Accumulates received bytes into three lists in turn: length, header, then body.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
    class NewHsmsMessage : HsmsMessage
    {
        public void AddData(byte[] data)
        {
            if(messageLength == null){
                messageLength   = new List<byte>();

            }
            // Each call adds its whole chunk to the first list whose count is still below 4. A
            // 4-byte chunk fills the length, and the next chunk goes to the header.
            if(messageLength.Count < 4){
                messageLength.AddRange(data);
                return;
            }

            if(messageHeader == null){
                messageHeader    = new List<byte>();
            }
            if (messageHeader.Count < 4)
            {
                messageHeader.AddRange(data);
                return;
            }

            if (message == null)
            {
                message = new List<byte>();
            }

            message.AddRange(data);
        }
    }
}
