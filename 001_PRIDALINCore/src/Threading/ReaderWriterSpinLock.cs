namespace PRIDALIN.Core.Threading {
    using System.Threading;

    /// <summary>
    /// Light reader/writer lock for short sections, used as a plain field (value type, no
    /// construction needed). Not recursive. The write lock belongs to the thread that took it.
    /// The plain Exit methods release only what is held and are silent otherwise; the
    /// Validate forms throw <see cref="SynchronizationLockException"/> when nothing was held.
    /// </summary>
    public struct ReaderWriterSpinLock {
        // 0 = free, > 0 = number of readers, < 0 = -(managed thread id of the writer)
        int state;

        public void EnterReadLock() {
            var spin = new SpinWait();
            while (true) {
                int s = state;
                if (s >= 0 && Interlocked.CompareExchange(ref state, s + 1, s) == s) {
                    return;
                }
                spin.SpinOnce();
            }
        }

        public void ExitReadLock() {
            TryExitRead();
        }

        public void ExitReadLockValidate() {
            if (!TryExitRead()) {
                throw new SynchronizationLockException("The read lock is not held.");
            }
        }

        public void EnterWriteLock() {
            int owner = -Thread.CurrentThread.ManagedThreadId;
            var spin = new SpinWait();
            while (Interlocked.CompareExchange(ref state, owner, 0) != 0) {
                spin.SpinOnce();
            }
        }

        public void ExitWriteLock() {
            TryExitWrite();
        }

        public void ExitWriteLockValidate() {
            if (!TryExitWrite()) {
                throw new SynchronizationLockException("The write lock is not held by this thread.");
            }
        }

        bool TryExitRead() {
            while (true) {
                int s = state;
                if (s <= 0) {
                    return false;
                }
                if (Interlocked.CompareExchange(ref state, s - 1, s) == s) {
                    return true;
                }
            }
        }

        bool TryExitWrite() {
            int owner = -Thread.CurrentThread.ManagedThreadId;
            return Interlocked.CompareExchange(ref state, 0, owner) == owner;
        }
    }
}
