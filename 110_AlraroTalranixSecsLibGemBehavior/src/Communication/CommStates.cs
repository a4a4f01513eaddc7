using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using System.Xml.Serialization;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Communication
{
    /// <summary>
    /// Substates of the communication state
    /// </summary>
    public enum CommStates
    {
        /// <summary>
        /// Disabled
        /// </summary>
        Disabled,
        /// <summary>
        /// Enabled, not communicating
        /// </summary>
        EnabledNotCommunicating,
        /// <summary>
        /// Host requested connection
        /// </summary>
        CrFromHost,
        /// <summary>
        /// Equipment initiated connection. 
        /// </summary>
        EqInitiatedConnect,
        /// <summary>
        /// Passive mode. Wait delay
        /// </summary>
        WaitDelay,
        /// <summary>
        /// Passive mode. Waiting for CRA
        /// </summary>
        WaitCra,
        /// <summary>
        /// Enabled, Communicating
        /// </summary>
        EnabledCommunicating,
        /// <summary>
        /// Wait for response
        /// </summary>
        WaitForS1F2
    }
}
