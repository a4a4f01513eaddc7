/*
 * Mirrors the centering station's state from device JSON: magazine-present and magazine-centered
 * flags, plus child parts for the lift platform, the stopper and the centering cylinder.
 * ParseMessage dispatches on each key of the incoming object. It hands sub-objects to the matching
 * part's ParseMessage and casts the two flag values to bool. There is no try/catch here. An
 * unknown key or a failed conversion, here or inside a child part, leaves the loop and reaches the
 * caller, and keys already processed from that message keep their new values.
 */
using WELRORA.Loadport_OHT_AGV.Models;

using WELRORA.NuGet.LoadportProtocol;
using WELRORA.NuGet.InfrastructureModels;

using Newtonsoft.Json.Linq;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class CompartmentCenter : BindableBase, ICompartment, IHasJsonMessageParser
    {
        // #################################################################################################
        // Fields
        // #################################################################################################

        #region Private Fields

        bool _magazinePresent;

        bool _magazineCentered;

        #endregion Private Fields
        #region Other object references

        /// <summary>
        /// The three parts are created once with the compartment; ParseMessage updates them in
        /// place and never swaps the references.
        /// </summary>
        public PartLiftPlatform LiftPlatform { get; private set; } = new PartLiftPlatform();

        public PartStopper Stopper { get; private set; } = new PartStopper();

        public PartCylinderWithOpenSensor CenterCylinder { get; private set; } = new PartCylinderWithOpenSensor();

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
                // PropertyChanged fires only on a real transition, so repeating the same status
                // does not refresh bound views.
                if (_magazinePresent != value)
                {
                    _magazinePresent = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool MagazineCentered
        {
            get => _magazineCentered;
            private set
            {
                if (_magazineCentered != value)
                {
                    _magazineCentered = value;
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
            // The object's key order decides what gets applied. For
            // {"MagazinePresent":true,"Bad":0,"MagazineCentered":true} the first flag is set, Bad
            // throws, and MagazineCentered keeps its old value.
            foreach (var message in partObject)
            {
                string category = message.Key;

                // A plain string switch, so keys must match exactly; "magazinePresent" falls to
                // the default branch.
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

                    case "CenterCylinder":
                        {
                            CenterCylinder.ParseMessage(message.Value.ToObject<JObject>());
                        }
                        break;

                    case "MagazinePresent":
                        {
                            MagazinePresent = (bool)message.Value;
                        }
                        break;

                    case "MagazineCentered":
                        {
                            MagazineCentered = (bool)message.Value;
                        }
                        break;

                    default:
                        {
                            // The key itself becomes the exception message, so the caller sees
                            // which key was not recognised.
                            throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                        }
                }
            }
        }

        #endregion Public Methods
    }
}
