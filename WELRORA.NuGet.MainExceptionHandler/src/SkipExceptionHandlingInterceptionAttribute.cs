using System;

namespace WELRORA.NuGet.MainExceptionHandler.Helper
{
    /// <summary>
    /// Marks a method whose exceptions the main exception handler interceptor leaves to the caller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class SkipExceptionHandlingInterceptionAttribute : Attribute
    {
    }
}
