/*
 * Lists the stacklight module's error codes under the Stacklight error category, each with a
 * readable description; SimpleStacklightException turns the chosen value into an int and passes it
 * on as its error number.
 */
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

// ReSharper disable InconsistentNaming
namespace WELRORA.SimpleStacklight
{
    [ErrorCategory(ErrorCategory.Stacklight)]
    internal enum ApplicationErrorSimpleStacklightModule
    {
        [Description("Unspecified")]
        Unspecified,

        [Description("Error in Stacklight Configuration for use of digital output")]
        ConfigurationErrorDigitalIO,
    }
}
