/*
 * Mirrors the load port PLC group from incoming JSON. ParseMessage routes each key to the Info
 * part, the Safety part or the error message. Because the constructor subscribes to Safety's
 * change notifications, every change of Safety.Ok reaches the service as NotifyUnsafe with the
 * value inverted.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.Loadport_OHT_AGV.Service;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    /// <summary>
    /// The load port's PLC: its program info, its last error message and its safety circuit. When
    /// the safety circuit opens or closes, the service is told (it shows the safety wizard).
    /// </summary>
    public class GroupPLC : BindableBase, ICompartment, IHasJsonMessageParser
    {
        private readonly ILoadportOHTAGVService _loadportOHTAGVService;

        private string _errorMsg;

        public GroupPLC(ILoadportOHTAGVService loadportOHTAGVService)
        {
            _loadportOHTAGVService = loadportOHTAGVService;
            // Subscribed in the constructor, before any message is parsed, so even the first Ok
            // value received is forwarded; Safety is only ever set by its initializer, so the
            // subscription stays attached.
            Safety.PropertyChanged += Safety_PropertyChanged;
        }

        public PartInfo Info { get; private set; } = new PartInfo();

        public PartSafety Safety { get; private set; } = new PartSafety();

        public string ErrorMsg
        {
            get => _errorMsg;
            private set
            {
                // Only a changed value notifies, so the same message repeated raises no event.
                if (_errorMsg != value)
                {
                    _errorMsg = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void ParseMessage(JObject partObject)
        {
            // Keys are handled in message order, so an unknown key throws only after the keys
            // before it were applied.
            foreach (var message in partObject)
            {
                switch (message.Key)
                {
                    case "Info":
                        Info.ParseMessage(message.Value.ToObject<JObject>());
                        break;
                    case "Safety":
                        Safety.ParseMessage(message.Value.ToObject<JObject>());
                        break;
                    case "ErrorMsg":
                        ErrorMsg = (string)message.Value;
                        break;
                    default:
                        throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }

        private void Safety_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PartSafety.Ok))
            {
                // Ok true means safe, so the value is inverted; the returned Task is not awaited,
                // so the handler returns before the service has finished.
                _loadportOHTAGVService.NotifyUnsafe(!Safety.Ok);
            }
        }
    }
}
