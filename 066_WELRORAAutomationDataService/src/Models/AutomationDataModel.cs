/*
 * Automation names keyed by number; each load clears and refills it.
 */
using System.Collections.Generic;

namespace WELRORA.AutomationDataService.Models
{
    public class AutomationDataModel
    {
        public Dictionary<int, string> KnownAutomationNames { get; set; } = new Dictionary<int, string>();

    }
}
