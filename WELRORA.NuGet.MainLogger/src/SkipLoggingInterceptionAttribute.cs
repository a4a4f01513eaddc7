using System;

namespace WELRORA.NuGet.MainLogger.Helper
{
    /// <summary>
    /// Marks a method whose calls the main logger interceptor does not log.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class SkipLoggingInterceptionAttribute : Attribute
    {
    }
}
