using Castle.DynamicProxy;
using WELRORA.NuGet.NLogBase.Base;

namespace WELRORA.NuGet.MainLogger.Services
{
    /// <summary>
    /// The application's main logger. As an interceptor it writes one entry per call of an
    /// intercepted service; callers also write through <see cref="Logger"/> directly.
    /// </summary>
    public interface IMainLoggerInterceptor : IInterceptor
    {
        /// <summary>
        /// The NLog based logger every entry goes through.
        /// </summary>
        LogNLogBase Logger { get; }
    }
}
