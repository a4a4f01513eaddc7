/*
 * Holds one report: a report ID and its values in order, without variable IDs.
 */
using Alraro.Talranix.SecsLib.Items;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets
{
    public class EventReportSendItem
    {
        public INumericItem Rptid { get; set; }
        public List<Item> V { get; set; }
        public EventReportSendItem()
        {
            // The list starts empty rather than null.
            V = new List<Item>();
        }
    }
}
