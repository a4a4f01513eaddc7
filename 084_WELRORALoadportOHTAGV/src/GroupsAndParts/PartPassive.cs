/*
 * Carries the handoff's passive side in both directions. SendCmds wraps the changed output signals
 * in the group and part names and sends them through the service. ParseMessage takes the same keys
 * coming back and acts only on ES, L_REQ and U_REQ. Errors in either direction go to the global
 * handler instead of to the caller.
 */
using System;
using System.Collections.Generic;
using WELRORA.NuGet.LoadportProtocol;
using WELRORA.Loadport_OHT_AGV.Models;
using Newtonsoft.Json.Linq;
using WELRORA.Loadport_OHT_AGV.Service;
using Newtonsoft.Json;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartPassive : IPart, IHasJsonMessageParser
    {
        private readonly ILoadportOHTAGVService _loadportOHTAGVService;         
        private readonly string                         _groupName;
        private readonly string                         _partName;
        private readonly IE84HandoffPassive _e84HandoffPassive;

        public PartPassive(IE84HandoffPassive E84HandoffPassive, ILoadportOHTAGVService loadportOHTAGVService, string groupName, string partName)
        {
            _e84HandoffPassive      = E84HandoffPassive;
            _loadportOHTAGVService  = loadportOHTAGVService;
            _groupName              = groupName;
            _partName               = partName;
        }

        /// <summary>
        /// Nests the dictionary twice. With part name "Passive" and cmds holding READY = true, the
        /// text sent is {groupName:{"Passive":{"READY":true}}}, where groupName is the value given
        /// to the constructor, written without indentation.
        /// </summary>
        public void SendCmds(IDictionary<string, bool> cmds)
        {
            try
            {
                string tmp = JsonConvert.SerializeObject(cmds);

                JObject ji = JObject.Parse(tmp);

                JObject jl = new JObject{{ _partName, ji }};

                JObject jg = new JObject { { _groupName, jl } };

                _loadportOHTAGVService.Send(JsonConvert.SerializeObject(jg, Newtonsoft.Json.Formatting.None));

            }
            catch (Exception ex)
            {
                GloballyAvailableLogAndExceptionHandler.Handle(ex);
            }
        }

        public void ParseMessage(JObject partObject)
        {
            // Each key has its own try block, so one bad key is logged and the rest of the message
            // still applies.
            foreach (KeyValuePair<string, JToken> keyValue in partObject)
            {
                try
                {
                    switch (keyValue.Key)
                    {
                        case "ES":
                            // ES is on in normal operation, as in E84; an off value stops the
                            // handoff.
                            if (!keyValue.Value.ToObject<bool>())
                                _e84HandoffPassive.Stop();
                            break;
                        case "L_REQ":
                            // Forwarded as is; it writes the handoff's L_REQ output directly until
                            // the loop next sets it.
                            _e84HandoffPassive.LoadMagazineRequest(keyValue.Value.ToObject<bool>());
                            break;
                        case "U_REQ":
                            _e84HandoffPassive.UnloadMagazineRequest(keyValue.Value.ToObject<bool>());
                            break;
                        default:
                            throw new NotImplementedException(keyValue.Key);
                        // These are outputs driven by the handoff's loop, so incoming values for
                        // them are accepted and ignored rather than logged as unknown.
                        case "VA"     : break; 
                        case "HO_AVBL": break; 
                        case "READY"  : break;
                        case "VS_0"   : break;
                        case "VS_1"   : break;
                    }
                }
                catch (Exception ex)
                {
                    GloballyAvailableLogAndExceptionHandler.Handle(ex);
                }
            }
        }
    }
}
