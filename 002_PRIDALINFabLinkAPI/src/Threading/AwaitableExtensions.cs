/*
 * Adds a GetAwaiter extension that wraps a SynchronizationContext in a
 * SynchronizationContextAwaiter.
 */
using System.Threading;

namespace PRIDALIN.FabLink.API.Threading
{
    public static class AwaitableExtensions
    {
        public static IAwaitable GetAwaiter(this SynchronizationContext context)
        {
            // A null context throws here, before any awaiter is built.
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));

            return new SynchronizationContextAwaiter(context);
        }
    }
}
