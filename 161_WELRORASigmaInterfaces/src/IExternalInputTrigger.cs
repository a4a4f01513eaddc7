/*
 * Read-only flags that ask to end a continuous test, end a test gracefully, or end it abruptly.
 */
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IExternalInputTrigger))]
    public interface IExternalInputTrigger
    {
        bool EndContinousTest { get; }
        bool EndTestGracefully { get; }
        bool EndTestAbrupt { get; }
    }
}
