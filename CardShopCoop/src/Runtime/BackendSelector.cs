/*
 * Runs one connect attempt at a time over a chosen INetworkingBackend. Connect first leaves any
 * current attempt, checks availability, configures the backend and starts it with a fresh
 * ConnectionId, passing itself as the callbacks. The backend answers through BearerReady and
 * Failed, and each answer is ignored unless its id matches the current attempt, so late answers
 * from an abandoned attempt do nothing. BearerReady starts the shared CoopRuntimeContext on the
 * handed bearer, as host or joiner.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CardShopCoop.Net.Datagrams;
using CardShopCoop.Net.Networking;
using CardShopCoop.UI;

namespace CardShopCoop.Runtime
{
    /// <summary>
    /// The host's selector of networking backends. Host, Join and Leave are the calls a menu makes;
    /// the session runs on the bearer of the current attempt.
    /// </summary>
    internal sealed class BackendSelector : IBackendConnectCallbacks
    {
        /// <summary>
        /// Static and bumped with Interlocked, so ids start at 1 and never equal
        /// default(ConnectionId), which names no attempt.
        /// </summary>
        private static long _attempts;
        private readonly CoopRuntimeContext _context;
        private readonly List<INetworkingBackend> _backends = new List<INetworkingBackend>();
        private INetworkingBackend _backend;
        private ConnectMode _mode;
        private ConnectionId _attempt;

        internal BackendSelector(CoopRuntimeContext context) { _context = context; }

        internal IReadOnlyList<INetworkingBackend> Backends => _backends;

        internal IDisposable Add(INetworkingBackend backend)
        {
            // Kept in a local so that Dispose unsubscribes the very delegate it added; the Task
            // that Join returns is discarded.
            Action<INetworkingBackend, FieldValues> join = (source, values) => _ = Join(source, values);
            _backends.Add(backend);
            backend.JoinRequested += join;
            return new Registration(() =>
            {
                backend.JoinRequested -= join;
                _backends.Remove(backend);
            });
        }

        internal Task Host(INetworkingBackend backend, FieldValues values) => Connect(backend, ConnectMode.Host, values);

        internal Task Join(INetworkingBackend backend, FieldValues values) => Connect(backend, ConnectMode.Join, values);

        private async Task Connect(INetworkingBackend backend, ConnectMode mode, FieldValues values)
        {
            // Leaving first clears _backend, so if the backend then proves unavailable, no attempt
            // is current.
            Leave();
            var availability = await backend.GetAvailabilityAsync();
            if (!availability.Available)
            {
                CoopAlert.Show(backend.DisplayName + " is unavailable", availability.Reason);
                return;
            }
            backend.Configure(values);
            _backend = backend;
            _mode = mode;
            _attempt = new ConnectionId(Interlocked.Increment(ref _attempts));
            backend.Connect(_attempt, mode, values, this);
        }

        /// <summary>Disconnects the current attempt and stops the session, telling the other side.</summary>
        internal void Leave()
        {
            // The old values are captured and cleared before Stop and Disconnect, so any callback
            // they trigger for this attempt is already stale.
            var backend = _backend;
            var attempt = _attempt;
            _backend = null;
            _attempt = default;
            _context.Stop(true);
            backend?.Disconnect(attempt);
        }

        public void BearerReady(ConnectionId attempt, IDatagramTransport bearer)
        {
            if (attempt == _attempt && _backend != null) _context.Start(bearer, _mode == ConnectMode.Host, _backend.LocalUserName);
        }

        /// <summary>Nothing to do: the session already runs on the bearer that BearerReady handed over.</summary>
        public void Connected(ConnectionId attempt) { }

        public void Failed(ConnectionId attempt, string reason, bool retryable = false)
        {
            // Unlike Leave, this passes false to Stop and does not call Disconnect.
            if (attempt != _attempt || _backend == null) return;
            CoopAlert.Show("Connection failed", reason);
            _attempt = default;
            _backend = null;
            _context.Stop(false);
        }

        private sealed class Registration : IDisposable
        {
            private Action _dispose;

            internal Registration(Action dispose) { _dispose = dispose; }

            public void Dispose()
            {
                // Running the action once and then dropping it makes a second Dispose do nothing.
                _dispose?.Invoke();
                _dispose = null;
            }
        }
    }
}
