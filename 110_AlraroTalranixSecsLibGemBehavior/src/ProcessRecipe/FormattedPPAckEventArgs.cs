/*
 * Extends the formatted process-program event with an ACK code that starts as Permitted; only this
 * class or its subclasses can change it, through the protected setter.
 */
using Alraro.Talranix.SecsLib.Data;
using System;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    public class FormattedPPAckEventArgs : FormattedPPEventArgs
    {

        #region Public
        public AcknowledgeCodeS7 ACK
        {
            get;
            protected set;
        }
        #endregion

        #region Constructors
        public FormattedPPAckEventArgs(String ppid, String mdln, String softrev, IDictionary<String, List<String>> processCommands)
            : base(ppid, mdln, softrev, processCommands)
        {
            ACK = AcknowledgeCodeS7.Permitted;
        }
        #endregion
    }

}
