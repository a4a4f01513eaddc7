using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.MeasurementResultStats.Exceptions
{
    /// <summary>
    /// The statistics of all results of a result type are missing.
    /// </summary>
    [Serializable]
    public class ResultStatisticsNotAvailableException : WELRORAApplicationException
    {
        public ResultStatisticsNotAvailableException(string message) : base(message) { }

        protected ResultStatisticsNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The method has no test result definition for a result type in the statistics.
    /// </summary>
    [Serializable]
    public class TestResultDefinitionNotAvailableException : WELRORAApplicationException
    {
        public TestResultDefinitionNotAvailableException(string message) : base(message) { }

        protected TestResultDefinitionNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The SPC parameters (specification limits) of a result type are missing.
    /// </summary>
    [Serializable]
    public class SPCParametersNotAvailableException : WELRORAApplicationException
    {
        public SPCParametersNotAvailableException(string message) : base(message) { }

        protected SPCParametersNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
