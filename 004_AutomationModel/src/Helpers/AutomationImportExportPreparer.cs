/*
 * Turns a serialized automation into a prepared copy for import or export: it rebuilds the
 * automation against the given tester, clears its run storage, optionally converts leadframe load
 * entries, and serializes it again.
 */
using WELRORA.SharedClasses;

namespace AutomationModel.Helpers
{
    public class AutomationImportExportPreparer : IPrepareByteArrayForImportExport
    {
        public byte[] PrepareByteArrayForImportExport(byte[] MACR_Automation, ITester tester, bool convertLeadframeLoadEntryToSetUseLeadframeEntries)
        {
            var automation = Entries.Automation.GetAutomationFromByteArray(MACR_Automation, tester);
            Services.ImportExportServices.ResetRunStorage(automation);
            if (convertLeadframeLoadEntryToSetUseLeadframeEntries)
                Services.ImportExportServices.ConvertAnyLeadframeLoadEntryToSetUseLeadframeEntries(automation);
            var result = automation.GetByteArray();
            // The bytes are read out before the automation is disposed.
            automation.Dispose();
            return result;
        }
    }
}
