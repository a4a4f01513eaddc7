/*
 * Holds the safety Ok flag from JSON. The setter raises PropertyChanged only when the flag flips,
 * and GroupE84 turns that into Start on true and Stop on false for the handoff. A key other than
 * "Ok" throws LoadportException.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartSafety : BindableBase, IPart, IHasJsonMessageParser
    {
        #region /// Shared memory cmds ///
        private bool _ok;

        public bool Ok
        {
            get
            {
                return _ok;
            }
            private set
            {
                if(_ok != value)
                {
                    _ok = value; 
                    RaisePropertyChanged(nameof(Ok));
                }
            }
        }
        public void Reset()
        {
            throw new System.NotImplementedException();
        }
        #endregion /// Shared memory cmds ///

        public void ParseMessage(JObject partObject)
        {
            foreach (KeyValuePair<string, JToken> part in partObject)
            {
                switch (part.Key)
                {
                    // A repeated "Ok": true raises no event, so it does not start the handoff
                    // again.
                    case "Ok": Ok = (bool)part.Value; break;
                    default: throw new LoadportException(part.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }
    }
}
