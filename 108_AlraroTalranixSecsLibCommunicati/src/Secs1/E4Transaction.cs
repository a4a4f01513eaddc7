/*
 * Ties one data-layer transaction to the SECS-I block header expected next for it and to its own
 * Timers object. SetReplyTimer raises the reply-timer flag on that object and CancelReplyTimer
 * lowers it, while ResetReplyTimer and ReplyTimer hand off to Timers itself.
 */
namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
  class E4Transaction
  {
    private BlockHeader m_expectedBlockHeader;
    private Alraro.Talranix.SecsLib.Data.Transaction.Transaction m_transaction;
    private Timers m_timers;

    public E4Transaction(BlockHeader expecetedBlockHeader, Alraro.Talranix.SecsLib.Data.Transaction.Transaction transaction)
    {
      m_expectedBlockHeader = expecetedBlockHeader;
      m_transaction = transaction;
      m_timers = new Timers();
    }

    public void SetExpectedBlockHeader(BlockHeader expectedBlockHeader)
    {
      m_expectedBlockHeader = expectedBlockHeader;
    }

    public BlockHeader ExpectedBlockHeader
    {
      get
      {
        return m_expectedBlockHeader;
      }
    }

    public uint TransactionId
    {
      get
      {
        return m_transaction.TransactionId.TransactionId;
      }
    }

    public void ResetReplyTimer()
    {
      m_timers.ResetReplyTimer();
    }

    public void CancelReplyTimer()
    {
      // Only the flag is cleared; the timer value itself is left to ResetReplyTimer.
      m_timers.replyTimerSet = false;
    }

    /// <summary>
    /// Set ReplyTimer active
    /// </summary>
    public void SetReplyTimer()
    {
      m_timers.replyTimerSet = true;
    }

    /// <summary>
    /// Check if ReplyTimer flag is active
    /// </summary>
    public bool ReplyTimerSet
    {
      get { return m_timers.replyTimerSet; }
    }

    public uint ReplyTimer
    {
      get { return m_timers.ReplyTimer; }
    }    
  }
}
