/*
 * Request that passes a copied list of equipment constants to the host interface in one
 * SendConstants call.
 */
using System.Collections.Generic;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendConstantsRequest : IServiceRequest
    {
        private readonly List<EquipmentConstant> constants;

        public SendConstantsRequest(IEnumerable<EquipmentConstant> constants)
        {
            // A null argument throws here, from the List constructor.
            this.constants = new List<EquipmentConstant>(constants);
        }

        public void Process(IHostInterfaceContract service)
        {
            service.SendConstants(this.constants);
        }
    }
}
