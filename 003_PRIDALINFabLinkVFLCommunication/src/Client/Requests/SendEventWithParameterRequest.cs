/*
 * Batches named events, each with an optional parameter list, and replays them to the host
 * interface with one SendEvent call per entry, in the order they were added.
 */
using System;
using System.Collections.Generic;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendEventWithParameterRequest : IServiceRequest
    {
        /// <summary>
        /// A list of pairs rather than a dictionary, so the same event name may be queued twice and
        /// is then sent twice.
        /// </summary>
        private readonly List<KeyValuePair<string, List<Variable>>> events = new List<KeyValuePair<string, List<Variable>>>();

        public void AddEvent(string eventName, IEnumerable<Variable> eventData = null)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                throw new ArgumentNullException("eventName");
            }
            // Omitting eventData stores a null list, which is passed on unchanged to SendEvent.
            var paramList = eventData != null ? new List<Variable>(eventData) : null;

            KeyValuePair<string, List<Variable>> kvp = new KeyValuePair<string, List<Variable>>(eventName, paramList);
            this.events.Add(kvp);
        }

        public void Process(IHostInterfaceContract service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            foreach (var evt in events)
            {
                service.SendEvent(evt.Key, evt.Value);
            }
        }
    }
}
