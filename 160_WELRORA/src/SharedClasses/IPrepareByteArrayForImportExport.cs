/*
 * Transforms an automation byte array for a given tester before import or export, optionally
 * converting leadframe load entries.
 */
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public interface IPrepareByteArrayForImportExport
    {
        byte[] PrepareByteArrayForImportExport(byte[] MACR_Automation, ITester tester, bool convertLeadframeLoadEntryToSetUseLeadframeEntries);
    }
}
