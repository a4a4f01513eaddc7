/*
 * Mirrors the load station's state from device JSON: a magazine-present flag and the lift platform
 * part. ParseMessage passes the LiftPlatform sub-object to that part and casts MagazinePresent to
 * bool, notifying only on a change. An unknown key or a failed conversion throws straight out to
 * the caller, with no local catch.
 */
using WELRORA.Loadport_OHT_AGV.Models;

using WELRORA.NuGet.LoadportProtocol;
using WELRORA.NuGet.InfrastructureModels;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class CompartmentLoad: BindableBase, ICompartment, IHasJsonMessageParser
    {
        // #################################################################################################
        // Fields
        // #################################################################################################

        #region Private Fields

        bool _magazinePresent;

        #endregion Private Fields
        #region Other object references

        /// <summary>
        /// Created once with the compartment and updated in place by parsing; outside code cannot
        /// replace it.
        /// </summary>
        public PartLiftPlatform LiftPlatform { get; private set; } = new PartLiftPlatform();

        #endregion Other object references
        // #################################################################################################
        // Properties
        // #################################################################################################

        #region Field-Accessor Properties

        public bool MagazinePresent
        {
            get => _magazinePresent;
            private set
            {
                // The equality check suppresses notifications when the device resends an unchanged
                // value.
                if (_magazinePresent != value)
                {
                    _magazinePresent = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion Field-Accessor Properties
        // #################################################################################################
        // Constructors
        // #################################################################################################

        #region Constructors

        #endregion Constructors
        // #################################################################################################
        // Methods
        // #################################################################################################

        #region Public Methods

        public void ParseMessage(JObject partObject)
        {
            // Keys are processed in order, and the first failure ends the loop. Any key before it
            // stays applied, any key after it is ignored.
            foreach (var message in partObject)
            {
                string category = message.Key;

                switch (category)
                {
                    case "LiftPlatform":
                        {
                            LiftPlatform.ParseMessage(message.Value.ToObject<JObject>());
                        }
                        break;

                    case "MagazinePresent":
                        {
                            // Explicit Json.NET conversion; a value that cannot become a bool
                            // throws to the caller.
                            MagazinePresent = (bool)message.Value;
                        }
                        break;

                    default:
                        {
                            // The key is passed as the message so the rejected name is visible
                            // where the exception is handled.
                            throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                        }
                }
            }
        }

        #endregion Public Methods
    }
}
