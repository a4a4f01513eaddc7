/*
 * Holds the two end-sensor states of a cylinder as the load port reports them. ParseMessage sets
 * Open and Closed from a JSON object and rejects any other key. Each property notifies bound views
 * only when its value changes.
 */
using Newtonsoft.Json.Linq;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    /// <summary>
    /// A cylinder that senses both ends (the PC sends GoClose).
    /// </summary>
    public class PartCylinderWithOpenAndClosedSensor : BindableBase, IPart, IHasJsonMessageParser
    {
        private bool _open;

        public bool Open
        {
            get => _open;
            private set
            {
                // Comparing first keeps repeated status messages from raising change events.
                if (_open != value)
                {
                    _open = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool _closed;

        public bool Closed
        {
            get => _closed;
            private set
            {
                if (_closed != value)
                {
                    _closed = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void ParseMessage(JObject partObject)
        {
            // Keys are applied in order, so a key after an unknown one is never read; a key
            // missing from the message leaves its property unchanged.
            foreach (var message in partObject)
            {
                switch (message.Key)
                {
                    case "Open":
                        Open = (bool)message.Value;
                        break;
                    case "Closed":
                        Closed = (bool)message.Value;
                        break;
                    default:
                        throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }
    }
}
