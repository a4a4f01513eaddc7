/*
 * Declares two small enums: a textual state kind and graph settings choices.
 */
using System.Windows;
using System.Windows.Interop;

namespace WELRORA.CondorSigma
{
    public enum TextualStateType
    {
        Message,
        Error
    }

    public enum enumGraphSettings
    {
        Canceled,
        Measurement,
        Method
    }
}
