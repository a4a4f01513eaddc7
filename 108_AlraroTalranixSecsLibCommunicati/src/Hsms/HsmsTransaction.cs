/*
 * Tracks the reply timeout for a single transaction using Environment.TickCount milliseconds. The
 * timer is off until SetReplyTimer records the start tick. ReplyTimereExceeded then becomes true
 * once the elapsed time is strictly greater than ReplyTimeout. CancelReplyTimer turns the check
 * off again.
 */
using System;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
    class HsmsTransaction
    {
        public HsmsTransaction(uint replyTimeout)
        {
            ReplyTimeout = replyTimeout;
        }

        public UInt32 ReplyTimeout { get; set; }

        public bool ReplyTimereExceeded
        {
            get
            {
                // Reply time exceeded
                if (replyToSet)
                {
                    // TickCount wraps about every 49.7 days. The difference is taken in unsigned
                    // arithmetic, so it stays correct across a wrap.
                    if (unchecked((uint)System.Environment.TickCount - replyTo) > ReplyTimeout)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// This initial tick is never compared, because replyToSet stays false until SetReplyTimer
        /// overwrites it.
        /// </summary>
        private uint replyTo                   = (uint)System.Environment.TickCount;
        private bool replyToSet = false;
        public void SetReplyTimer()
        {
            replyToSet = true;
            replyTo = (uint)System.Environment.TickCount;
        }
        public void CancelReplyTimer()
        {
            replyToSet = false;
        }
    };
}
