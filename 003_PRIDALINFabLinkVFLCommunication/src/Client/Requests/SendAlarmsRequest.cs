/*
 * Request that hands a snapshot of alarms to the host interface in one SendAlarms call.
 */
using System;
using System.Collections.Generic;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendAlarmsRequest : IServiceRequest
    {
        private readonly List<Alarm> alarms;

        public SendAlarmsRequest(IEnumerable<Alarm> alarms)
        {
            // Copied so later changes to the caller's sequence do not alter what is sent.
            this.alarms = new List<Alarm>(alarms);
        }

        public void Process(IHostInterfaceContract service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            service.SendAlarms(this.alarms);
        }
    }
}
