using CardShopCoop.Api;
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Datagrams;

namespace CardShopCoop.Runtime
{
    /// <summary>
    /// One side of the session as this side sees it: itself, or a connection over the bearer.
    /// </summary>
    internal sealed class CoopPeer : ICoopPeer
    {
        private readonly CoopRuntimeContext _context;

        internal CoopPeer(CoopRuntimeContext context, DatagramPeer endpoint, int connectionId, bool isHost, bool isSelf)
        {
            _context = context;
            Endpoint = endpoint;
            ConnectionId = connectionId;
            IsHost = isHost;
            IsSelf = isSelf;
        }

        internal DatagramPeer Endpoint { get; }

        /// <summary>The host's id for this connection; 0 for the host itself.</summary>
        internal int ConnectionId { get; }

        public string Name { get; internal set; }
        public ConnectionState State { get; internal set; }
        public bool IsHost { get; }
        public bool IsSelf { get; }
        public PlayerRef Player { get; internal set; }

        public void Send(INetMessage message) => _context.SendTo(this, message);

        public override string ToString() => Name ?? (IsHost ? "Host" : "Player");
    }
}
