/*
 * Watches WMI for USB device arrivals and removals and republishes each one as a UsbEventOccurred
 * event carrying vendor and product IDs parsed from hex. The constructor starts two
 * ManagementEventWatcher instances built by Utils helpers. Their callbacks can arrive on other
 * threads, pass through one lock so subscribers see events one at a time, and route any exception
 * to Utils.HandleException instead of letting it escape. Dispose stops both watchers, and only the
 * first call does so.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Text;

namespace WELRORA.UtilsManaged
{
    public class UsbEventArgs : EventArgs
    {
        public readonly int Vid;
        public readonly int Pid;
        public readonly bool Removed;
        public readonly bool WholeDevice;

        /// <summary>
        /// Each ID string has its first four characters skipped before it is parsed as hex, e.g.
        /// "XXXX1A2B" gives 0x1A2B; a string shorter than four characters throws. If either parse
        /// fails, both IDs stay 0, while Removed and WholeDevice are set regardless.
        /// </summary>
        public UsbEventArgs ( string vid, string pid, bool removed, bool wholeDevice )
        {
            if (int.TryParse ( vid.Substring ( 4 ), NumberStyles.HexNumber, null, out var vidNumber ) && int.TryParse ( pid.Substring ( 4 ), NumberStyles.HexNumber, null, out var pidNumber ))
            {
                Vid = vidNumber;
                Pid = pidNumber;
            }

            Removed = removed;
            WholeDevice = wholeDevice;
        }

        public override string ToString ()
        {
            var stringBuilder = new StringBuilder ();
            // X4 prints each ID as four uppercase hex digits with leading zeros, matching the hex
            // parsing in the constructor.
            stringBuilder.AppendFormat ( "Vid={0:X4}, Pid={1:X4}: {2}, WholeDevice={3}", Vid, Pid, Removed ? "Removed" : "Inserted", WholeDevice );
            return stringBuilder.ToString ();
        }
    }

    public class UsbEventWatcher : IDisposable
    {
        private class LockClass
        {
        }

        /// <summary>
        /// A private lock instance means no outside code can take the same lock.
        /// </summary>
        private readonly object syncObject = new LockClass ();

        private ManagementEventWatcher eventWatcherUsbInserted;
        private ManagementEventWatcher eventWatcherUsbDeleted;

        public event EventHandler<UsbEventArgs> UsbEventOccurred;

        public UsbEventWatcher ()
        {
            StartListeningForUsbEvents ();
        }

        private void HandleUsbInsertOrRemoveEvent ( EventArrivedEventArgs e, bool removed )
        {
            // Block enter lock. Other threads will block at this point until the first thread exit lock.
            lock (syncObject)
            {
                Trace.WriteLine ( Utils.Timestamp + $" USB: HandleUsbInsertOrRemoveEvent({( removed ? "Removed" : "Inserted" )})" );

                // Subscribers are notified only when Utils.GetPidVid manages to extract IDs; other
                // events are traced above and then dropped.
                if (Utils.GetPidVid ( e, removed, out var vid, out var pid, out var wholeDevice ))
                {
                    // Subscribers run while the lock is held, so a slow handler delays the
                    // processing of the next USB event.
                    UsbEventOccurred?.Invoke ( this, new UsbEventArgs ( vid, pid, removed, wholeDevice ) );
                }
            }
        }

        /// <summary>
        /// Listen for USB add and remove events
        /// </summary>
        private void StartListeningForUsbEvents ()
        {
            eventWatcherUsbInserted = Utils.StartListeningForUsbInsertedEvents ();
            // The handler is attached before Start, so an event arriving right after the watcher
            // starts is not missed.
            eventWatcherUsbInserted.EventArrived += delegate ( object s, EventArrivedEventArgs e )
            {
                try
                {
                    HandleUsbInsertOrRemoveEvent ( e, false );
                }
                catch (Exception exception)
                {
                    // Catching here keeps an exception from a subscriber or from ID parsing off
                    // the watcher's callback thread.
                    Utils.HandleException ( exception, false );
                }
            };
            eventWatcherUsbInserted.Start ();

            eventWatcherUsbDeleted = Utils.StartListeningForUsbDeletedEvents ();
            eventWatcherUsbDeleted.EventArrived += delegate ( object s, EventArrivedEventArgs e )
            {
                try
                {
                    HandleUsbInsertOrRemoveEvent ( e, true );
                }
                catch (Exception exception)
                {
                    Utils.HandleException ( exception, false );
                }
            };
            eventWatcherUsbDeleted.Start ();
        }

        /// <summary>
        /// Stop listening for USB add and remove events
        /// </summary>
        private void StopListeningForUsbEvents ()
        {
            eventWatcherUsbDeleted?.Stop ();

            eventWatcherUsbInserted?.Stop ();
        }

        #region IDisposable

        private bool _disposed;

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose ()
        {
            Dispose ( true );
            GC.SuppressFinalize ( this );
        }

        protected virtual void Dispose ( bool disposing )
        {
            // _disposed turns repeated Dispose calls after the first into no-ops.
            if (!_disposed)
            {
                // With disposing false, as from a finalizer, the watchers are left alone; no
                // finalizer is declared here, so that path is reached only through a derived
                // class.
                if (disposing)
                {
                    StopListeningForUsbEvents ();
                }

                _disposed = true;
            }
        }

        #endregion IDisposable
    }
}
