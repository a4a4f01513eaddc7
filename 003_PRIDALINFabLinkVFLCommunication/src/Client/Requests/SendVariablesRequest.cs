/*
 * Request that takes a copy of a sequence of variables when it is built and sends that copy to the
 * host interface in one SendVariables call.
 */
using System;
using System.Collections.Generic;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendVariablesRequest : IServiceRequest
    {
        private readonly List<Variable> variables;

        public SendVariablesRequest(IEnumerable<Variable> variables)
        {
            if (variables == null)
            {
                throw new ArgumentNullException("variables");
            }
            // Because of this copy, variables added to the source after construction are not sent.
            this.variables = new List<Variable>(variables);
        }

        public void Process(IHostInterfaceContract service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            service.SendVariables(this.variables);
        }
    }
}
