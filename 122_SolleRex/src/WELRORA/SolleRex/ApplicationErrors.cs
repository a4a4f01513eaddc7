/*
 * Error codes for the barcode lookup, carried as integers inside its exceptions.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SolleRex
{
    [ErrorCategory(ErrorCategory.SolleRex_BarcodeToAutomationIdService)]
    enum ApplicationErrors
    {
        Unspecified,
        RemoteNameCouldNotBeResolved,
        ResultCodeIsNotOk,
    }
}
