/*
 * Tracks a lift's Up and Down flags from JSON. ParseMessage sets each flag from its key, and each
 * setter raises PropertyChanged only when its flag flips. The flags are set independently, so
 * nothing here keeps them opposite: both may be true or both false. An unknown key throws
 * LoadportException and ends the loop over keys.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartLift : BindableBase, IPart, IHasJsonMessageParser
    {
        #region /// Shared memory cmds ///
        private bool _up;
        private bool _down;

        public bool GoUp { 
            get
            {
                throw new System.NotImplementedException();
            } 
        }
        public bool Up {
            get
            {
                return _up;
            }
            private set
            {
                if (_up != value)
                {
                    _up = value;
                    RaisePropertyChanged(nameof(Up));
                }
            }
        }
        public bool Down
        {
            get
            {
                return _down;
            }
            private set
            {
                if (_down != value)
                {
                    _down = value;
                    RaisePropertyChanged(nameof(Down));
                }
            }
        }
        #endregion /// Shared memory cmds ///

        /// <summary>
        /// Keys are taken in message order. With Up true and Down false in one message, Up's
        /// notification fires before Down is set.
        /// </summary>
        public void ParseMessage(JObject partObject)
        {
            foreach (KeyValuePair<string, JToken> part in partObject)
            {
                switch (part.Key)
                {
                    case "Up":
                        Up       = (bool)part.Value;
                        break;
                    case "Down":
                        Down     = (bool)part.Value;
                        break;
                    default:
                        throw new LoadportException(part.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }
    }
}
