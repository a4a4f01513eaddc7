/*
 * Static hub that passes exceptions on to Utils.HandleException and writes raw information lines
 * to the logger assigned through the write-only Log property.
 */
using System;

using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.NLogBase.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.Loadport_OHT_AGV.Models
{
    public static class GloballyAvailableLogAndExceptionHandler
    {
        static IMainLoggerInterceptor _log;

        public static IMainLoggerInterceptor Log { set => _log = value; }

        public static void Handle(Exception ex) => Utils.HandleException(ex, false);

        /// <summary>
        /// Needs Log to be set first, and its Logger must be a LogNLogBase for the cast to succeed.
        /// </summary>
        public static void LogRaw(string msg) => ((LogNLogBase)_log.Logger).Information(msg);
    }
}
