/*
 * Error codes that WaferMapInfException carries for INF parsing, categorised by the attribute as
 * recoverable format errors.
 */
using System.Xml.Serialization;
using WELRORA.WaferMapImport;

namespace WELRORA.WaferMapImportInf
{
    [UtilsManaged.ErrorCategory(UtilsManaged.ErrorCategory.Format | UtilsManaged.ErrorCategory.Recoverable)]
    enum ApplicationErrors
    {
        Unspecified = 0,
        FormatError = 1,
    }
}
