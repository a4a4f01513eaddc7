/*
 * Holds one annotated report: a report ID and a map from variable ID items to their values.
 */
using Alraro.Talranix.SecsLib.Items;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets
{
    public class AnnotatedEventReportSendItem
    {
        public INumericItem Rptid { get; set; }
        public Dictionary<INumericItem, Item> Vid_V { get; set; }
        public AnnotatedEventReportSendItem()
        {
            // The map starts empty, so callers can add pairs at once, and its keys are matched by
            // the item type's own equality.
            Vid_V = new Dictionary<INumericItem, Item>();
        }
    }
}
