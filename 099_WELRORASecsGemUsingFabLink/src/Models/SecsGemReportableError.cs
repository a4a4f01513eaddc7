/*
 * One recorded error: when it happened, the exception if any, its combined number and text as
 * strings, and the classification reported for it.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    public class SecsGemReportableError
    {
        public DateTimeOffset TimeStamp { get; set; }

        public Exception? Ex { get; set; }

        public String? CombinedErrorNumber { get; set; }

        public String? ErrorString { get; set; }

        public SecsGemErrorClassification SecsGemErrorClassification { get; set; }
    }
}
