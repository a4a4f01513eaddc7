/*
 * Mirrors the lift platform's up and down end sensors from load port JSON. ParseMessage sets Up
 * and Down from their keys and throws on any other key. Each property raises a change notification
 * only when its value flips.
 */
using Newtonsoft.Json.Linq;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    /// <summary>
    /// A lift platform with its end sensors (the PC sends GoUp).
    /// </summary>
    public class PartLiftPlatform : BindableBase, IPart, IHasJsonMessageParser
    {
        private bool _up;

        public bool Up
        {
            get => _up;
            private set
            {
                // Up and Down are stored independently and nothing here keeps them exclusive: a
                // message can set both true or both false.
                if (_up != value)
                {
                    _up = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool _down;

        public bool Down
        {
            get => _down;
            private set
            {
                if (_down != value)
                {
                    _down = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void ParseMessage(JObject partObject)
        {
            // An empty object changes nothing; keys before an unknown one are already applied when
            // it throws.
            foreach (var message in partObject)
            {
                switch (message.Key)
                {
                    case "Up":
                        Up = (bool)message.Value;
                        break;
                    case "Down":
                        Down = (bool)message.Value;
                        break;
                    default:
                        throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }
    }
}
