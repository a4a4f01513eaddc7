using System;
using Xunit;

namespace WELRORA.Tests
{
    /// <summary>
    /// A test of a class that declares WPF types (PresentationCore/PresentationFramework), which
    /// Mono cannot load: it runs on Windows and is skipped under Mono.
    /// </summary>
    public sealed class WindowsOnlyFactAttribute : FactAttribute
    {
        public WindowsOnlyFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "Needs WPF, which does not load under Mono";
        }
    }
}
