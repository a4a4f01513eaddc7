/*
 * Gives every communication failure the application-communications category and an
 * ApplicationErrors code, so one catch on the base type covers all of them. The four subclasses
 * each fix their own code in the constructor and pass it up; callers choose the code only by
 * choosing which subclass to throw. The code is cast to int before it reaches
 * WELRORAApplicationException, which stores it with the category. UsbCommunicator throws these
 * types and catches two of them separately during device discovery.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CommunicationsManaged
{
    /// <summary>
    /// De volgende xxxException zijn omgeturnde exceptions die in Managed code geworpen kunnen worden
    /// </summary>
    [Serializable]
	public class CommunicationsManagedException : WELRORAApplicationException
	{
        const ErrorCategory errorCategory = CommunicationErrorCategories.ApplicationCommunications;

        public CommunicationsManagedException() { }
        /// <summary>
        /// The enum value becomes the numeric error code; for example,
        /// CannotFindRequestedDeviceException is 1 because Unspecified is 0.
        /// </summary>
        public CommunicationsManagedException(string message, ApplicationErrors error)
            : base(message, CommunicationErrorCategories.ApplicationCommunications, (int)error)
        { }

        /// <summary>
        /// Keeps the lower-level exception as the inner exception, so the original failure stays
        /// visible when the wrapper is reported.
        /// </summary>
        public CommunicationsManagedException(string message, ApplicationErrors error, Exception inner)
            : base(message, CommunicationErrorCategories.ApplicationCommunications, (int)error, inner)
        { }

        /// <summary>
        /// Serialization constructor that lets the serializable base exception be rebuilt from
        /// SerializationInfo; it adds no state of its own.
        /// </summary>
        protected CommunicationsManagedException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {	}

    }

    /// <summary>
    /// The requested communication device could not be found.
    /// </summary>
    public class CannotFindRequestedDeviceException : CommunicationsManagedException
    {
        public CannotFindRequestedDeviceException(string msg)
            : base(msg, ApplicationErrors.CannotFindRequestedDeviceException)
        { }
    }

    /// <summary>
    /// Attempt to write USB device with unverified identity.
    /// </summary>
    public class IdentityOfWELRORAUsbDeviceNotYetVerifiedException : CommunicationsManagedException
    {
        public IdentityOfWELRORAUsbDeviceNotYetVerifiedException(string msg)
            : base(msg, ApplicationErrors.IdentityOfWELRORAUsbDeviceNotYetVerifiedException)
        { }

    }

    /// <summary>
    /// UsbCommunicator throws this on short writes and missing replies, and discovery and Find
    /// catch it per device so one failing device does not stop the scan.
    /// </summary>
    public class UsbCommunicationException : CommunicationsManagedException
    {
        public UsbCommunicationException(string msg)
            : base(msg, ApplicationErrors.UsbCommunicationException)
        { }

        public UsbCommunicationException(string msg, Exception ex)
            : base(msg, ApplicationErrors.UsbCommunicationException, ex)
        { }
    }

    /// <summary>
    /// Thrown when the serial-number read gets an empty reply; it derives from the base type, not
    /// from UsbCommunicationException, so it needs its own catch.
    /// </summary>
    public class UsbCommunicationCannotReadFromBank0Exception : CommunicationsManagedException
    {
        public UsbCommunicationCannotReadFromBank0Exception(string msg)
            : base(msg, ApplicationErrors.UsbCommunicationCannotReadFromBank0Exception)
        { }
    }
}
