/*
 * Wraps an unsigned transaction identifier that is fixed when constructed.
 */
namespace Alraro.Talranix.SecsLib.Data.Transaction
{
    public class TransactionItem
    {
        public uint TransactionId { get; private set; }

        public TransactionItem(uint id)
        {
            TransactionId = id;
        }
    }
}
