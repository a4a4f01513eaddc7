/*
 * Holds the machine's online, remote, lock, loader access and SECS/GEM flags, and raises the
 * matching event only when a flag really changes. Commands from the application change the flags
 * at once and complete synchronously with true; the going-online commands also report the remote
 * choice to the host. After InitializeRemoteServiceUI, the host's own online and lock events are
 * copied into the same flags through SetOnline and SetLocked. Both paths therefore share the same
 * change checks and the same event order.
 */
using System;
using System.Threading.Tasks;
using WELRORA.SigmaInterfaces;

namespace WELRORA.RemoteService.ServiceUI
{
    /// <summary>
    /// Keeps the machine's remote state. Going online (local or remote) is reported to the host;
    /// the host's own online and lock changes are taken over. Every change raises its event.
    /// </summary>
    public class RemoteServiceUI : IRemoteServiceUI
    {
        public event EventHandler<EventArgs> LoadportManualAccessModeChanged;
        public event EventHandler<EventArgs> OnlineStateChanged;
        public event EventHandler<EventArgs> OnlineRemoteStateChanged;
        public event EventHandler<EventArgs> OnlineRemoteIsLockedStateChanged;
        public event EventHandler<EventArgs> SecsGemConnectionEnabledChanged;

        public bool IsLoadportUsed { get; private set; }
        public bool IsSecsGemConnectionEnabled { get; private set; }
        public bool IsOnline { get; private set; }
        public bool LoadportManualAccessMode { get; private set; }
        public bool OnlineRemote { get; private set; }
        public bool OnlineRemoteIsLocked { get; private set; }
        public IRemoteHost RemoteHost { get; private set; }

        public void InitializeRemoteServiceUI(IRemoteHost remoteHost)
        {
            // The handlers come off the old host first, so calling this again, or with null,
            // leaves no earlier host feeding changes into this instance.
            if (RemoteHost != null)
            {
                RemoteHost.OnlineStateChanged -= RemoteHost_OnlineStateChanged;
                RemoteHost.OnlineRemoteIsLocked -= RemoteHost_OnlineRemoteIsLocked;
            }
            RemoteHost = remoteHost;
            if (RemoteHost != null)
            {
                RemoteHost.OnlineStateChanged += RemoteHost_OnlineStateChanged;
                RemoteHost.OnlineRemoteIsLocked += RemoteHost_OnlineRemoteIsLocked;
            }
        }

        public Task<bool> GoOnlineLocalAsync()
        {
            SetOnline(true, false);
            // The host is told after the local flags are set, so listeners of the change events
            // already see the new state; with no host nothing is reported.
            RemoteHost?.ReportOnlineState(false);
            return Task.FromResult(true);
        }

        public Task<bool> GoOnlineRemoteAsync(bool onlineRemote)
        {
            SetOnline(true, onlineRemote);
            RemoteHost?.ReportOnlineState(onlineRemote);
            return Task.FromResult(true);
        }

        public Task<bool> LockOnlineRemoteAsync(bool isLocked)
        {
            // Only the local flag changes here; the lock is not reported to the host.
            SetLocked(isLocked);
            return Task.FromResult(true);
        }

        public Task<bool> ChangeLoaderAccessModeAsync(bool isManualMode)
        {
            if (LoadportManualAccessMode != isManualMode)
            {
                LoadportManualAccessMode = isManualMode;
                LoadportManualAccessModeChanged?.Invoke(this, EventArgs.Empty);
            }
            return Task.FromResult(true);
        }

        public Task<bool> ChangeSecsGemConnectionEnableModeAsync(bool isConnectionEnabled)
        {
            if (IsSecsGemConnectionEnabled != isConnectionEnabled)
            {
                IsSecsGemConnectionEnabled = isConnectionEnabled;
                SecsGemConnectionEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// OnlineStateChanged is raised before OnlineRemoteStateChanged, each only on an actual
        /// change; going local while online remote raises just the second event.
        /// </summary>
        private void SetOnline(bool isOnline, bool onlineRemote)
        {
            if (IsOnline != isOnline)
            {
                IsOnline = isOnline;
                OnlineStateChanged?.Invoke(this, EventArgs.Empty);
            }
            if (OnlineRemote != onlineRemote)
            {
                OnlineRemote = onlineRemote;
                OnlineRemoteStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SetLocked(bool isLocked)
        {
            if (OnlineRemoteIsLocked != isLocked)
            {
                OnlineRemoteIsLocked = isLocked;
                OnlineRemoteIsLockedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The host decides online, but remote is only kept, never switched on here. With
        /// OnlineRemote true, the host going offline gives SetOnline(false, false) and both events
        /// fire. Coming back online then gives SetOnline(true, false), so remote stays off until
        /// GoOnlineRemoteAsync is called.
        /// </summary>
        private void RemoteHost_OnlineStateChanged(object sender, EventArgs e) => SetOnline(RemoteHost.Online, RemoteHost.Online && OnlineRemote);

        private void RemoteHost_OnlineRemoteIsLocked(object sender, EventArgs e) => SetLocked(RemoteHost.IsRemoteLocked);
    }
}
