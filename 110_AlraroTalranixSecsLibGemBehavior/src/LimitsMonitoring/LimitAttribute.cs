/*
 * Describes the limit setup of one variable: its ID, units, allowed minimum and maximum, and its
 * list of Limit entries.
 */
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    public class LimitAttribute
    {
        public uint VID { get; private set; }
        public string Units { get; set; }
        public Item LimitMin { get; set; }
        public Item LimitMax { get; set; }
        public List<Limit> Limits { get; private set; }
        public bool LimitSupported { get; set; }

        /// <summary>
        /// Defaults are empty units, an empty limit list, empty ASCII items for the minimum and
        /// maximum, and limits marked unsupported.
        /// </summary>
        public LimitAttribute(uint vid)
        {
            VID = vid;
            Units = "";
            Limits = new System.Collections.Generic.List<Limit>();
            LimitMin = Item.CreateItem(typeof(AsciiItem), "");
            LimitMax = Item.CreateItem(typeof(AsciiItem), "");
            LimitSupported = false;
        }
    }
}
