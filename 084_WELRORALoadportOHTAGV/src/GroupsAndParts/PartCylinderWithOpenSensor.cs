/*
 * Tracks the single open-end sensor of a cylinder from load port JSON; only the key Open is
 * accepted, and any other key throws LoadportException with ProtocolIssueNoSuchKey.
 */
using Newtonsoft.Json.Linq;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    /// <summary>
    /// A cylinder that only senses its open end (the PC sends GoClose).
    /// </summary>
    public class PartCylinderWithOpenSensor : BindableBase, IPart, IHasJsonMessageParser
    {
        private bool _open;

        public bool Open
        {
            get => _open;
            private set
            {
                // Notifies only on a change, so the same state reported again is silent.
                if (_open != value)
                {
                    _open = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void ParseMessage(JObject partObject)
        {
            foreach (var message in partObject)
            {
                switch (message.Key)
                {
                    case "Open":
                        // The bool cast throws when the value is JSON null or cannot be converted,
                        // rather than leaving Open as it was.
                        Open = (bool)message.Value;
                        break;
                    default:
                        throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }
    }
}
