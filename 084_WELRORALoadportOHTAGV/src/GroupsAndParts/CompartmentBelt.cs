/*
 * Keeps the belt compartment's state as it arrives in JSON from the device: a magazine-present
 * flag and the belt motor as a child part. ParseMessage walks the object's keys. It passes the
 * Motor sub-object to PartMotor.ParseMessage and stores MagazinePresent, which raises a change
 * notification only when the value differs. Each key is handled in its own try block, so a bad key
 * is logged through the global handler and the remaining keys are still applied.
 */
using System;

using WELRORA.Loadport_OHT_AGV.Models;

using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WELRORA.UtilsManaged;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class CompartmentBelt: BindableBase, ICompartment, IHasJsonMessageParser
    {
        // #################################################################################################
        // Fields
        // #################################################################################################

        #region Private Fields

        bool _magazinePresent;

        #endregion Private Fields
        // #################################################################################################
        // Properties
        // #################################################################################################

        #region Field-Accessor Properties

        public bool MagazinePresent
        {
            get => _magazinePresent;
            // The setter is private, so only ParseMessage changes the flag. The equality check
            // keeps repeated identical messages from raising PropertyChanged again.
            private set
            {
                if (_magazinePresent != value)
                {
                    _magazinePresent = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion Field-Accessor Properties

        #region Other object references
        /// <summary>
        /// Created together with the compartment, and outside code cannot replace it. Bindings to
        /// Motor stay valid while its fields are updated in place.
        /// </summary>
        public PartMotor Motor { get; private set; } = new PartMotor();
        #endregion Other object references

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
            foreach (var message in partObject)
            {
                string category = message.Key;

                // Each key gets its own try block. For {"Foo":1,"MagazinePresent":true} the
                // unknown Foo throws and is handled, and MagazinePresent is still set. PartMotor
                // has no catch of its own, so a bad key inside the Motor object also ends up in
                // this catch.
                try
                {
                    switch (category)
                    {
                        case "Motor":
                            {
                                Motor.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        case "MagazinePresent":
                            {
                                // Explicit Json.NET conversion; a value it cannot turn into a bool
                                // throws and is handled by the catch below.
                                MagazinePresent = (bool)message.Value;
                            }
                            break;

                        default:
                            {
                                throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                            }
                    }
                }
                catch(Exception ex)
                {
                    GloballyAvailableLogAndExceptionHandler.Handle(ex);
                }
            }
        }
        #endregion Public Methods
    }
}
