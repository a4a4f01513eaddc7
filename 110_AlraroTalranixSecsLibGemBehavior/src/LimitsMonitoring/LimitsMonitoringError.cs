/*
 * Carries one VID's rejection for the S2F46 reply: a definition-level code and, optionally, one
 * LID with its limit-level reason. VariableErrorReason stays null unless a limit-value check
 * failed.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    public class LimitsMonitoringError
    {
        public UInt32 VID { get; set; }
        
        public VariableLimtDefinitionAcknowledgeCode LimitErrorReason { get; set;}

        public  KeyValuePair<byte, VariableLimitAttributeSetAcknowledgeCode>? VariableErrorReason { get; set; }

        public LimitsMonitoringError(uint vid, VariableLimtDefinitionAcknowledgeCode ack) 
        {
            this.VID = vid;
            this.LimitErrorReason = ack;
        }

    }
}
