using System.Collections.Concurrent;
using System.Threading;

namespace WELRORA.Threading
{
    /// <summary>
    /// Named locks shared by all users of the owner type T: one semaphore of count one per key.
    /// Create gives the key's lock, making it on first use; Get gives an existing one.
    /// </summary>
    public static class Lock<T>
    {
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks =
            new ConcurrentDictionary<string, SemaphoreSlim>();

        public static SemaphoreSlim Create(string key)
        {
            return Locks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        }

        public static SemaphoreSlim Get(string key)
        {
            return Locks.TryGetValue(key, out SemaphoreSlim semaphore)
                ? semaphore
                : throw new System.Collections.Generic.KeyNotFoundException($"No lock {key} for {typeof(T).Name}.");
        }
    }
}
