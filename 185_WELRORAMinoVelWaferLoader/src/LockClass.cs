namespace WELRORA.MinoVel.WaferLoader
{
    /// <summary>
    /// The object the loader locks while it writes to the loader's socket (a class of its own, so
    /// the lock is easy to tell apart in a dump).
    /// </summary>
    internal class LockClass
    {
    }
}
