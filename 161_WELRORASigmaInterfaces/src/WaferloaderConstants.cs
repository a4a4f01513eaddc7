/*
 * Shares three static readonly strings. Unlike const fields, their values are read at run time
 * rather than compiled into callers.
 */
namespace WELRORA.SigmaInterfaces
{
    public static class WaferloaderConstants
    {
        public static readonly string WaferId = string.Empty;
        public static readonly string LotId = string.Empty;
        public static readonly string SlotNumbers = string.Empty;
    }
}
