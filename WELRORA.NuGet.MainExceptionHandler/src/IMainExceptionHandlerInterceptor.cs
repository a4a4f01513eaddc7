using System;
using Castle.DynamicProxy;

namespace WELRORA.NuGet.MainExceptionHandler.ExceptionHandler
{
    /// <summary>
    /// The application's main exception handler. As an interceptor it takes the exceptions that
    /// intercepted services throw; callers also hand caught exceptions to it directly.
    /// </summary>
    public interface IMainExceptionHandlerInterceptor : IInterceptor
    {
        void HandleException(Exception ex);
    }
}
