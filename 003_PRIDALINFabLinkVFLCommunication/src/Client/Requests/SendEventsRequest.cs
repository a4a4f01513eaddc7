/*
 * Request that forwards a copied list of event names to the host interface in a single SendEvents
 * call.
 */
using System;
using System.Collections.Generic;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendEventsRequest : IServiceRequest
    {
        private readonly List<string> eventNames;

        public SendEventsRequest(IEnumerable<string> eventNames)
        {
            // Null is rejected up front; an empty sequence is accepted and sent as an empty list.
            if (eventNames == null)
            {
                throw new ArgumentNullException("eventNames");
            }
            this.eventNames = new List<string>(eventNames);
        }

        public void Process(IHostInterfaceContract service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            service.SendEvents(this.eventNames);
        }
    }
}
