/*
 * Exception type that only forwards a message, an inner exception or serialized data to
 * WELRORAApplicationException. Unlike CondorSigmaException, it sets no error category or number
 * itself.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class ResultStatisticsNotAvailableException : WELRORAApplicationException
    {
        public ResultStatisticsNotAvailableException() { }
        public ResultStatisticsNotAvailableException(String message) : base(message) { }
        public ResultStatisticsNotAvailableException(String message, Exception inner) : base(message, inner) { }
        protected ResultStatisticsNotAvailableException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }
}
