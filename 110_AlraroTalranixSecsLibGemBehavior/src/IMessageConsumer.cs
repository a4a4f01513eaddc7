using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Common;

namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    /// <summary>
    /// Interface for classes that handle messages. 
    /// </summary>
    public interface IMessageConsumer
    {

        /// <summary>
        /// Sets the MessageHandler class to the GEM statemodel instance. 
        /// </summary>
        void SetMessageHandler(MessageHandler handler);

        /// <summary>
        /// Posts a transaction to the GEM brain
        /// </summary>
        void PostSecsMessage(Transaction transaction);

        /// <summary>
        /// Returns the identifier of the messages this class is able to process. 
        /// </summary>
        MessageIdentifier GetIdentifier();
    }
}
