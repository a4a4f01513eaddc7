/*
 * Mirrors the decentering station's state from device JSON: magazine-present and
 * magazine-decentered flags, plus four child parts. These are the lift platform, the stopper, a
 * decenter cylinder with an open sensor and a position cylinder with open and closed sensors.
 * ParseMessage routes each key either to a part's ParseMessage or to a bool flag whose setter
 * notifies only on change. With no try/catch, an unknown key or bad value anywhere in the tree
 * stops the loop and propagates to the caller. Keys handled earlier in that same message stay
 * applied.
 */
using WELRORA.Loadport_OHT_AGV.Models;

using WELRORA.NuGet.LoadportProtocol;
using WELRORA.NuGet.InfrastructureModels;

using Newtonsoft.Json.Linq;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class CompartmentDecenter : BindableBase, ICompartment, IHasJsonMessageParser
    {
        // #################################################################################################
        // Fields
        // #################################################################################################

        #region Private Fields

        bool _magazinePresent;

        bool _magazineDecentered;

        #endregion Private Fields
        #region Other object references

        /// <summary>
        /// All four parts are created once here; parsing updates them in place, so references held
        /// by views remain current.
        /// </summary>
        public PartLiftPlatform LiftPlatform { get; private set; } = new PartLiftPlatform();

        public PartStopper Stopper { get; private set; } = new PartStopper();

        public PartCylinderWithOpenSensor DecenterCylinder { get; private set; } = new PartCylinderWithOpenSensor();

        /// <summary>
        /// This is the only part in this compartment with both an open and a closed sensor, so its
        /// own parser accepts a different key set than DecenterCylinder's.
        /// </summary>
        public PartCylinderWithOpenAndClosedSensor PositionCylinder { get; private set; } = new PartCylinderWithOpenAndClosedSensor();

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
                if (_magazinePresent != value)
                {
                    _magazinePresent = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool MagazineDecentered
        {
            get => _magazineDecentered;
            private set
            {
                if (_magazineDecentered != value)
                {
                    _magazineDecentered = value;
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
            // Keys are applied in object order. For
            // {"Stopper":{...},"X":1,"MagazineDecentered":true} the stopper is updated, X throws,
            // and MagazineDecentered is never reached.
            foreach (var message in partObject)
            {
                string category = message.Key;

                // Keys are case-sensitive and must match exactly, e.g. "DecenterCylinder" and not
                // "decenterCylinder".
                switch (category)
                {
                    case "LiftPlatform":
                        {
                            LiftPlatform.ParseMessage(message.Value.ToObject<JObject>());
                        }
                        break;

                    case "Stopper":
                        {
                            Stopper.ParseMessage(message.Value.ToObject<JObject>());
                        }
                        break;

                    case "DecenterCylinder":
                        {
                            DecenterCylinder.ParseMessage(message.Value.ToObject<JObject>());
                        }
                        break;

                    case "PositionCylinder":
                        {
                            PositionCylinder.ParseMessage(message.Value.ToObject<JObject>());
                        }
                        break;

                    case "MagazinePresent":
                        {
                            // Explicit conversion; a value Json.NET cannot convert to bool throws
                            // out of ParseMessage.
                            MagazinePresent = (bool)message.Value;
                        }
                        break;

                    case "MagazineDecentered":
                        {
                            MagazineDecentered = (bool)message.Value;
                        }
                        break;

                    default:
                        {
                            // The unrecognised key name is the message, so the caller can report
                            // which key broke the message.
                            throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                        }
                }
            }
        }

        #endregion Public Methods
    }
}
