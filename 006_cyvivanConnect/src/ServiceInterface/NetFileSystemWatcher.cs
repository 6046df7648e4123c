/*
 * Pairs a ConnectionState event payload with a watcher subclass whose error handler and timer
 * callback share one field: _reconnectTimer is non-null exactly while an outage is being polled.
 * OnError starts that timer, and TryReconnect clears it once watching works again.
 */
using System;
using System.IO;
using System.Threading;

namespace cyvivan.Connect.ServiceInterface.QrCode
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public ConnectionState ConnectionState { get; }
    }

    /// <summary>
    /// A FileSystemWatcher for folders on network shares: when the share goes away (the watcher
    /// reports an error), it reports Disconnected, checks every ReconnectInterval whether the folder
    /// is back, then watches it again and reports Reconnected.
    /// </summary>
    public class NetFileSystemWatcher : FileSystemWatcher
    {
        private Timer _reconnectTimer;

        public NetFileSystemWatcher(string path, string filter) : base(path, filter)
        {
            Error += OnError;
        }

        public TimeSpan ReconnectInterval { get; set; } = TimeSpan.FromSeconds(30);

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        private void OnError(object sender, ErrorEventArgs e)
        {
            // A running timer means an outage is already being handled, so later errors raise no
            // second Disconnected and start no second timer.
            if (_reconnectTimer != null)
                return;
            EnableRaisingEvents = false;
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.Disconnected));
            // ReconnectInterval is read only here, so changing it mid-outage has no effect until
            // the next error; the default gives a first check after 30 seconds.
            _reconnectTimer = new Timer(TryReconnect, null, ReconnectInterval, ReconnectInterval);
        }

        private void TryReconnect(object state)
        {
            // While the folder is missing, the timer keeps ticking and tries again next interval.
            if (!Directory.Exists(Path))
                return;
            try
            {
                EnableRaisingEvents = true;
            }
            catch (Exception)
            {
                // The timer is kept, so a failed re-enable is retried on the next tick.
                return;
            }
            _reconnectTimer?.Dispose();
            _reconnectTimer = null;
            // Runs on a thread-pool thread, because System.Threading.Timer invokes its callback
            // there.
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.Reconnected));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reconnectTimer?.Dispose();
                _reconnectTimer = null;
            }
            base.Dispose(disposing);
        }
    }
}
