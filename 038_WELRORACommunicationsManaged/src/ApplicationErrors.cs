/*
 * Lists the error codes that the communication exceptions cast to int and pass to their base
 * class, together with the application-communications error category.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CommunicationsManaged
{
    [ErrorCategory(WELRORA.UtilsManaged.CommunicationErrorCategories.ApplicationCommunications)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        CannotFindRequestedDeviceException,
        IdentityOfWELRORAUsbDeviceNotYetVerifiedException,
        UsbCommunicationException,
        UsbCommunicationCannotReadFromBank0Exception
    }
}
