namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;

    internal static class ExceptionExtensions
    {
        /// <summary>The innermost exception, following InnerException (and the first inner one of an AggregateException).</summary>
        public static Exception GetInnermostException(this Exception exception)
        {
            while (exception?.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }
    }
}
