/*
 * Holds a carrier identifier with an ordered list of slot bytes and gives them value equality and
 * a custom-attribute value. The slot list is copied when the map is built, and equality and
 * hashing are both derived from the carrier ID and the slots.
 */
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.Common.CustomAttributes;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
    public class Map : ICustomAttributeType
    {
        #region Properties

        /// <summary>
        /// Parent Carrier Name
        /// </summary>
        public string CarrierID { get; protected set; }

        /// <summary>
        /// Full Array of Substrate/Pedestal Locations
        /// </summary>
        public List<byte> Slots { get; protected set; }
        #endregion

        /// <summary>
        /// Copies the given slots into a new list, so later changes to the caller's sequence do not
        /// reach this map.
        /// </summary>
        public Map(string carrierID, IEnumerable<byte> slots)
        {
            CarrierID = carrierID;
            Slots = new List<byte>(slots);
        }

        #region Overrided Methods

        /// <summary>
        /// Two maps are equal only when their carrier IDs match and their slot lists have the same
        /// length and the same byte at every position, so order counts.
        /// </summary>
        public override bool Equals(object obj)
        {
            var p = (Map)obj;

            if (CarrierID.Equals(p.CarrierID))
            {
                if (Slots.Count == p.Slots.Count)
                {
                    for (int i = 0; i < Slots.Count; i++)
                    {
                        if (Slots[i] != p.Slots[i])
                            return false;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the carrier ID hash to the sum of the slot hashes. A sum does not depend on order,
        /// so slots [1,2] and [2,1] hash alike although Equals tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            var idHashCode = 0;
            foreach (var slot in Slots)
            {
                idHashCode += slot.GetHashCode();
            }

            return CarrierID.GetHashCode() + idHashCode;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns a two-element array of the carrier ID and the slot list itself, not a copy.
        /// </summary>
        object ICustomAttributeType.GetValue()
        {
            return new object[] { CarrierID, Slots };
        }
        #endregion
    }
}
