/*
 * Defines the exceptions for substrate and wafer loading failures. SubstrateLoadingException fixes
 * the category to SubstrateLoading, sets highest severity and the message-box flag, and passes the
 * error enum's integer value as the code. The wafer loader, leadframe and barcode exceptions
 * derive from it and keep those settings. CannotGetStripMapDataException derives from
 * RemoteHostException instead.
 */
namespace WELRORA.SigmaInterfaces
{
    using System;
    using WELRORA.UtilsManaged;

    [Serializable()]
    public class SubstrateLoadingException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.SubstrateLoading;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Highest;

        /// <summary>
        /// No constructor sets this, so it stays false unless the thrower sets it.
        /// </summary>
        public bool DoNotUnloadAutomatically { get; set; }

        /// <summary>
        /// Severity and the message-box flag are assigned after the base constructor, so these
        /// values replace whatever the base assigned.
        /// </summary>
        public SubstrateLoadingException(string message, SubstrateLoadingErrors error) : base(message, errorCategory, (int)error)
        {
            this.ErrorSeverity = defaultErrorSeverity;
            this.ShowInMessageBox = true;
        }

        public SubstrateLoadingException(string message, SubstrateLoadingErrors error, Exception inner) : base(message, errorCategory, (int)error, inner)
        {
            this.ErrorSeverity = defaultErrorSeverity;
            this.ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// Adds no state of its own. Catching this type selects wafer loader failures, which still
    /// inherit the substrate loading category, severity and message-box flag.
    /// </summary>
    [Serializable()]
    public class WaferLoaderRelatedException : SubstrateLoadingException
    {
        public WaferLoaderRelatedException(string message, SubstrateLoadingErrors error)
            : base(message, error)
        {
        }
        public WaferLoaderRelatedException(string message, SubstrateLoadingErrors error, Exception inner)
            : base(message, error, inner)
        {
        }
    }

    [Serializable()]
    public class NoWaferTableConfiguredException : WaferLoaderRelatedException
    {
        /// <summary>
        /// Sets Accumulate on top of the inherited settings. This is its only constructor, so it
        /// takes no inner exception.
        /// </summary>
        public NoWaferTableConfiguredException(string message, SubstrateLoadingErrors applicationError) : base(message, applicationError)
        {
            this.Accumulate = true;
        }
    }


    [Serializable()]
    public class WaferLoaderRelatedExceptionWithTwoLetterAbbreviation : WaferLoaderRelatedException
    {
        /// <summary>
        /// Stored as given with no check on its length, and settable after construction.
        /// </summary>
        public string TwoLetterAbbreviation { get; set; }

        public WaferLoaderRelatedExceptionWithTwoLetterAbbreviation(string twoLetterAbbreviation, string message, SubstrateLoadingErrors applicationError)
            : base(message, applicationError)
        {
            this.TwoLetterAbbreviation = twoLetterAbbreviation;

        }
        public WaferLoaderRelatedExceptionWithTwoLetterAbbreviation(string twoLetterAbbreviation, string message, SubstrateLoadingErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            this.TwoLetterAbbreviation = twoLetterAbbreviation;
        }

    }

    /// <summary>
    /// Derives from RemoteHostException, so it takes codes from RemoteHostErrors and the remote
    /// host category, not SubstrateLoadingErrors.
    /// </summary>
    public class CannotGetStripMapDataException : RemoteHostException
    {
        public CannotGetStripMapDataException(string message, RemoteHostErrors applicationError) : base(message, applicationError) { }
        public CannotGetStripMapDataException(string message, RemoteHostErrors applicationError, Exception inner) : base(message, applicationError, inner) { }
    }

    public class CannotGetBarcodeFromSubstrateException : SubstrateLoadingException
    {
        public CannotGetBarcodeFromSubstrateException(string message, SubstrateLoadingErrors applicationError) : base(message, applicationError)
        {
            this.ShowInMessageBox = true;
        }
    }


    /// <summary>
    /// Only forwards to the two base constructors, so all settings come from
    /// SubstrateLoadingException.
    /// </summary>
    public class ErrorLoadingLeadframeException : SubstrateLoadingException
    {
        public ErrorLoadingLeadframeException(string message, SubstrateLoadingErrors applicationError) : base(message, applicationError) { }
        public ErrorLoadingLeadframeException(string message, SubstrateLoadingErrors applicationError, Exception inner) : base(message, applicationError, inner) { }
    }
}
