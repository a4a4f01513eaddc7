using System;
using System.Text;
using Castle.DynamicProxy;
using WELRORA.NuGet.MainExceptionHandler.Helper;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.MainExceptionHandler.ExceptionHandler
{
    /// <summary>
    /// Writes handled exceptions to the main logger. An exception thrown by an intercepted call is
    /// handled here and not passed on: the call returns the default value of its return type.
    /// Methods marked with <see cref="SkipExceptionHandlingInterceptionAttribute"/> pass their
    /// exceptions to the caller unchanged.
    /// </summary>
    public class MainExceptionHandlerInterceptor : IMainExceptionHandlerInterceptor
    {
        private readonly IMainLoggerInterceptor _logger;

        public MainExceptionHandlerInterceptor(IMainLoggerInterceptor logger)
        {
            _logger = logger;
        }

        public void Intercept(IInvocation invocation)
        {
            if (IsSkipped(invocation))
            {
                invocation.Proceed();
                return;
            }

            try
            {
                invocation.Proceed();
            }
            catch (Exception ex)
            {
                var type = invocation.TargetType ?? invocation.Method.DeclaringType;
                _logger.Logger.Error($"Exception in {type?.FullName}.{invocation.Method.Name}");
                HandleException(ex);

                var returnType = invocation.Method.ReturnType;
                invocation.ReturnValue = returnType.IsValueType && returnType != typeof(void)
                    ? Activator.CreateInstance(returnType)
                    : null;
            }
        }

        /// <summary>
        /// Logs the exception with its inner exceptions and the stack trace as one error entry.
        /// </summary>
        public void HandleException(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            var text = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                text.Append(e == ex ? "" : " ---> ").Append(e.GetType().FullName).Append(": ").Append(e.Message);
            }

            text.AppendLine().Append(ex.StackTrace);
            _logger.Logger.Error(text.ToString());
        }

        /// <summary>
        /// The attribute counts on the called (interface) method and on the implementing method.
        /// </summary>
        private static bool IsSkipped(IInvocation invocation)
        {
            return invocation.Method.IsDefined(typeof(SkipExceptionHandlingInterceptionAttribute), true)
                   || (invocation.MethodInvocationTarget != null
                       && invocation.MethodInvocationTarget.IsDefined(typeof(SkipExceptionHandlingInterceptionAttribute), true));
        }
    }
}
