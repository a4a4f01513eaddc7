/*
 * Holds an unload compartment's state as it arrives in JSON. ParseMessage passes the "Platform"
 * and "Lift" sub-objects to the child parts created with the instance, and turns
 * "MagazineNotPresent" into a pair of opposite flags.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class CompartmentUnload: BindableBase, ICompartment, IHasJsonMessageParser
    {
        #region /// Shared memory cmds ///
        private bool _magazinePresent;

        public bool MagazinePresent 
        { 
            get
            {
                return _magazinePresent;
            }
            private set
            {
                // Raising only on a real flip means repeated messages with the same value notify
                // no one.
                if (_magazinePresent != value)
                {
                    _magazinePresent = value;
                    RaisePropertyChanged(nameof(MagazinePresent));
                }
            }
        }
        public bool MagazineNotPresent
        {
            get;
            private set;
        }
        #endregion /// Shared memory cmds ///

        /// <summary>
        /// Keys are applied in message order. An unknown key throws LoadportException after the
        /// keys before it have already updated the parts, and the keys after it are not read.
        /// </summary>
        public void ParseMessage(JObject partObject)
        {
            foreach (KeyValuePair<string, JToken> compartmentKeyAndValue in partObject)
            {
                switch (compartmentKeyAndValue.Key)
                {
                    case "Platform":
                        Platform.ParseMessage(compartmentKeyAndValue.Value.ToObject<JObject>());
                        break;
                    case "Lift":
                        Lift.ParseMessage(compartmentKeyAndValue.Value.ToObject<JObject>());
                        break;
                    case "MagazineNotPresent":
                        MagazineNotPresent  = (bool)compartmentKeyAndValue.Value;
                        // Derived as the inverse: "MagazineNotPresent": true gives MagazinePresent
                        // false.
                        MagazinePresent     = !MagazineNotPresent;
                        break;
                    default:
                        throw new LoadportException(compartmentKeyAndValue.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }

        public PartUnloadPlatform Platform
        {
            get;
            private set;
        } = new PartUnloadPlatform();
        public PartLift Lift
        {
            get;
            private set;
        } = new PartLift();
    }
}
