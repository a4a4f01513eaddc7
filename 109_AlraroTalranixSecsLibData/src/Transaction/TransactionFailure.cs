namespace Alraro.Talranix.SecsLib.Data.Transaction
{
    /// <summary>
    /// Explicit values keep stored or logged failures stable; NoFailure is three, not zero.
    /// </summary>
    public enum TransactionFailure
    {
        ProtocolTimeout = 0,
        ReplyTimeout = 1,
        Unknown = 2,
        NoFailure = 3,
        InvalidMessage = 4,
        /// <summary>
        /// Sending failed: the retry limit was exceeded.
        /// </summary>
        Communication = 5,
        /// <summary>
        /// A multi-block message stopped arriving (inter-block timeout T4).
        /// </summary>
        BlockStarved = 6,
        ReplyTimedOut = ReplyTimeout,
        MessageError = InvalidMessage
    }
}
