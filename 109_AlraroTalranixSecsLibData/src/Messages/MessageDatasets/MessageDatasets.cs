/*
 * Plain property holders that carry decoded message contents for link-event, name-list,
 * equipment-constant and define-report entries. They contain no logic. The two classes that carry
 * lists start them empty, so callers can add to them without a null check.
 */
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets
{
    public class LinkEventReportItem
    {
        public LinkEventReportItem()
        {
            // The setter stays public, so a caller can still replace the list, including with
            // null.
            RptidList = new List<INumericOrAsciiItem>();
        }

        public INumericOrAsciiItem Ceid { get; set; }

        public List<INumericOrAsciiItem> RptidList { get; set; }
    }

    public class StatusVariableNameListItem
    {
        public INumericItem Svid { get; set; }

        public string Svname { get; set; }

        public string Units { get; set; }
    }

    public class NewEquipmentConstantItem
    {
        public INumericItem Ecid { get; set; }

        /// <summary>
        /// Typed as the base Item, so a value of any item format can be held.
        /// </summary>
        public Item Ecv { get; set; }
    }

    public class EquipmentConstantNamelistItem
    {
        public INumericItem Ecid { get; set; }

        public AsciiItem Ecname { get; set; }

        /// <summary>
        /// Min, max and default are also typed as the base Item, so they need not share one format.
        /// </summary>
        public Item Ecmin { get; set; }

        public Item Ecmax { get; set; }

        public Item Ecdef { get; set; }

        public AsciiItem Units { get; set; }
    }

    public class DefineReportItem
    {
        public DefineReportItem()
        {
            // Starts empty for the same reason as RptidList above.
            VidList = new List<INumericOrAsciiItem>();
        }

        public INumericItem Rptid { get; set; }

        public List<INumericOrAsciiItem> VidList { get; set; }
    }
}
