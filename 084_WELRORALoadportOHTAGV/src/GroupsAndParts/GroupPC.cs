/*
 * Receives PC commands as JSON. A "GetAllStatus" key, whatever its value, raises PropertyChanged
 * under that name for subscribers such as GroupE84. Any other key throws LoadportException after
 * the earlier keys have been handled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class GroupPC : BindableBase, ICompartment, IHasJsonMessageParser
    {
        #region /// IRobotChild ///
        public void ParseMessage(JObject partObject)
        {
            foreach (KeyValuePair<string, JToken> part in partObject)
            {
                if (part.Key == nameof(GetAllStatus))
                {
                    GetAllStatus();
                }
                else
                {
                    throw new LoadportException(part.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }
    
        public void GetAllStatus()
        {
            // Used as a signal, not as a stored value: no property holds anything under this name.
            RaisePropertyChanged(nameof(GetAllStatus));
        }

        #endregion /// IRobotChild ///
    }
}
