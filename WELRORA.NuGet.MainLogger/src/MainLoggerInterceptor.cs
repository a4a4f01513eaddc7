using System.Reflection;
using Castle.DynamicProxy;
using WELRORA.NuGet.MainLogger.Helper;
using WELRORA.NuGet.NLogBase.Base;
using WELRORA.NuGet.NLogBase.Loggers;

namespace WELRORA.NuGet.MainLogger.Services
{
    /// <summary>
    /// Logs every intercepted method call at debug level before it runs. Property and event
    /// accessors, and methods marked with <see cref="SkipLoggingInterceptionAttribute"/>, are not
    /// logged.
    /// </summary>
    public class MainLoggerInterceptor : IMainLoggerInterceptor
    {
        /// <summary>
        /// Uses the file logger, which keeps an NLog configuration that is already in place and
        /// otherwise sets up the default log file.
        /// </summary>
        public MainLoggerInterceptor()
        {
            Logger = new NLogFileLogger();
        }

        public LogNLogBase Logger { get; }

        public void Intercept(IInvocation invocation)
        {
            MethodInfo method = invocation.Method;
            if (!method.IsSpecialName && !IsSkipped(invocation))
            {
                var type = invocation.TargetType ?? method.DeclaringType;
                Logger.Debug($"{type?.FullName}.{method.Name} called");
            }

            invocation.Proceed();
        }

        /// <summary>
        /// The attribute counts on the called (interface) method and on the implementing method.
        /// </summary>
        private static bool IsSkipped(IInvocation invocation)
        {
            return invocation.Method.IsDefined(typeof(SkipLoggingInterceptionAttribute), true)
                   || (invocation.MethodInvocationTarget != null
                       && invocation.MethodInvocationTarget.IsDefined(typeof(SkipLoggingInterceptionAttribute), true));
        }
    }
}
