/*
 * Defines a report-specific exception on the WELRORA application exception base, with the usual
 * four constructors; the protected one lets serialization rebuild it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.ReportGeneratorUsingStimulsoft.Exceptions
{
    [Serializable()]
    public class ReportException : WELRORAApplicationException
    {
        public ReportException() { }

        public ReportException(string message) : base(message) { }

        public ReportException(string message, System.Exception inner) : base(message, inner) { }

        protected ReportException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
