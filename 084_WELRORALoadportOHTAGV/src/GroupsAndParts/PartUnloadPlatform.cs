/*
 * Holds an unload platform's open and closed sensor flags as received from device JSON.
 * ParseMessage sets each flag from its own key, and the setters raise PropertyChanged only on
 * change. The two flags are stored independently, so any combination the device sends, including
 * both true or both false, is kept as is. An unknown key or a non-bool value throws
 * LoadportException or a conversion error straight to the caller.
 */
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

using Newtonsoft.Json.Linq;

using WELRORA.Loadport_OHT_AGV.Models;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartUnloadPlatform: BindableBase, IPart, IHasJsonMessageParser
    {
        // #################################################################################################
        // Fields
        // #################################################################################################

        #region Private Fields

        bool _open;

        bool _closed;

        #endregion Private Fields
        // #################################################################################################
        // Properties
        // #################################################################################################

        #region Field-Accessor Properties

        public bool Open
        {
            get => _open;
            private set
            {
                if (_open != value)
                {
                    _open = value;
                    RaisePropertyChanged();
                }
            }
        }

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

        #endregion Field-Accessor Properties
        // #################################################################################################
        // Methods
        // #################################################################################################

        #region Public Methods

        public void ParseMessage(JObject partObject)
        {
            foreach (var message in partObject)
            {
                string category = message.Key;

                // For {"Open":true,"Closed":false} both flags are updated. For
                // {"Open":true,"Foo":1} Open is set and Foo throws, ending the loop.
                switch (category)
                {
                    case "Open":
                        {
                            Open = (bool)message.Value;
                        }
                        break;

                    case "Closed":
                        {
                            Closed = (bool)message.Value;
                        }
                        break;

                    default:
                        {
                            // The rejected key name is the exception message.
                            throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                        }
                }
            }
        }
        #endregion Public Methods
    }
}
