using Newtonsoft.Json.Linq;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.Loadport_OHT_AGV.Service;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    /// <summary>
    /// The PLC's stress test group. No status of it is known to the PC, so every key it reports is
    /// rejected like any unknown key of the protocol.
    /// </summary>
    public class GroupStressTest : ICompartment, IHasJsonMessageParser
    {
        private readonly ILoadportOHTAGVService _loadportOHTAGVService;

        public GroupStressTest(ILoadportOHTAGVService loadportOHTAGVService)
        {
            _loadportOHTAGVService = loadportOHTAGVService;
        }

        public void ParseMessage(JObject partObject)
        {
            foreach (var message in partObject)
            {
                throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
            }
        }
    }
}
