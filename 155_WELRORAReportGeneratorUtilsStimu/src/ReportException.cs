using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    /// <summary>
    /// A report cannot be made (for example its template file is missing).
    /// </summary>
    [Serializable]
    public class ReportException : WELRORAApplicationException
    {
        public ReportException(string message) : base(message) { }

        protected ReportException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
