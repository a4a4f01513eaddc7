/*
 * Holds the limits of one monitored variable, keyed by limit ID, for LimitsMonitoring; ToString
 * pairs the VID with its configured name, e.g. VID 7 named Temp gives "7 (Temp)".
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    [Serializable]
    public class LimitVariable
    {
        public uint VID { get; private set; }
        /// <summary>
        /// While a definition is being staged, a null value marks a LID to be deleted.
        /// </summary>
        public Dictionary<byte, Limit> Limits { get; private set; }

        public LimitVariable(uint vid)
        {
            this.VID = vid;
            this.Limits = new Dictionary<byte, Limit>();
        }

        public override string ToString()
        {
            return VID + " (" + EquipmentConfiguration.Instance.VariableCollection[new UInt4Item(VID)].Name + ")";
        }
    }
}
