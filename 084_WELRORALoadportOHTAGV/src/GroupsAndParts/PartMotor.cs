/*
 * Holds the belt motor's direction flag, Inwards, as reported in device JSON. ParseMessage accepts
 * only the key "Inwards" and casts its value to bool; the setter notifies only when the flag
 * actually flips. Any other key throws LoadportException. There is no local catch, so that ends
 * the loop and goes to the caller. For CompartmentBelt, the caller's per-key catch logs it and
 * moves on to the belt's next key.
 */
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

using Newtonsoft.Json.Linq;

using WELRORA.Loadport_OHT_AGV.Models;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartMotor : BindableBase, IPart, IHasJsonMessageParser
    {
        // #################################################################################################
        // Fields
        // #################################################################################################

        #region Private Fields

        bool _inwards;

        #endregion Private Fields
        // #################################################################################################
        // Properties
        // #################################################################################################

        #region Field-Accessor Properties

        public bool Inwards
        {
            get => _inwards;
            // Private, so only parsing can change the direction; equal values do not raise
            // PropertyChanged.
            private set 
            {
                if (_inwards != value)
                {
                    _inwards = value;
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

                // Exact, case-sensitive match; "inwards" would be rejected.
                switch (category)
                {
                    case "Inwards":
                        {
                            // Explicit conversion; a value that cannot become a bool throws to the
                            // caller.
                            Inwards = (bool)message.Value;
                        }
                        break;

                    default:
                        {
                            throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                        }
                }
            }
        }
        #endregion Public Methods
    }
}
