/*
 * Defines the error codes for air valve failures and the exception that carries them, always under
 * the AirValve error category.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.VacuumOnDigitalIO
{
    [ErrorCategoryAttribute(ErrorCategory.AirValve)]
    public enum ApplicationErrorsAirValve
    {
        Unspecified,

        FunctionNotAvailable,

        ConfigurationErrorDigitalIO,
        AssignIoToAirValveFunction,
        AirValveNotEnabled,
        FunctionNotSupported,
        XmlElementInXmlFileNotRecognized,
        XmlEndElementNotInXmlFile,
    }

    [Serializable]
    public class AirValveException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.AirValve;

        /// <summary>
        /// The numeric code is the member's position in the enum, starting at 0 for Unspecified, so
        /// reordering members changes the reported codes.
        /// </summary>
        public AirValveException(string message, ApplicationErrorsAirValve error)
            : base(message, errorCategory, (int)error)
        {
        }
    }
}
