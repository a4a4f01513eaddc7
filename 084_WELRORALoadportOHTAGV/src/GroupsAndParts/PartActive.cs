/*
 * Turns the "Active" part of an E84 message into writes on the handoff's active inputs. Each of
 * the eight known keys sets the input of the same name, and the handoff's loop reads it on its
 * next pass.
 */
using System;
using System.Collections.Generic;
using WELRORA.NuGet.LoadportProtocol;
using WELRORA.Loadport_OHT_AGV.Models;
using Newtonsoft.Json.Linq;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartActive : IPart, IHasJsonMessageParser
    {
        private readonly IE84HandoffPassive _e84HandoffPassive;
        public PartActive(IE84HandoffPassive E84HandoffPassive) 
        { 
            // A null handoff is refused here, so ParseMessage can write to it without checks.
            _e84HandoffPassive = E84HandoffPassive ?? throw new ArgumentNullException(nameof(E84HandoffPassive));
        }

        /// <summary>
        /// Each key has its own try block. An unknown key, or a value ToObject cannot turn into
        /// bool, goes to the global handler while the other keys are still applied.
        /// </summary>
        public void ParseMessage(JObject partObject)
        {
            foreach (KeyValuePair<string, JToken> keyValue in partObject)
            {
                try
                {
                    switch (keyValue.Key)
                    {
                        case "VALID" : _e84HandoffPassive.VALID  = keyValue.Value.ToObject<bool>(); break;
                        case "CS_0"  : _e84HandoffPassive.CS_0   = keyValue.Value.ToObject<bool>(); break;
                        case "CS_1"  : _e84HandoffPassive.CS_1   = keyValue.Value.ToObject<bool>(); break;
                        case "TR_REQ": _e84HandoffPassive.TR_REQ = keyValue.Value.ToObject<bool>(); break;
                        case "BUSY"  : _e84HandoffPassive.BUSY   = keyValue.Value.ToObject<bool>(); break; 
                        case "COMPT" : _e84HandoffPassive.COMPT  = keyValue.Value.ToObject<bool>(); break;
                        case "CONT"  : _e84HandoffPassive.CONT   = keyValue.Value.ToObject<bool>(); break;
                        case "AM_AVBL": _e84HandoffPassive.AM_AVBL= keyValue.Value.ToObject<bool>(); break;
                        default:
                            throw new NotImplementedException(keyValue.Key);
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
