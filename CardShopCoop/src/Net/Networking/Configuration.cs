using CardShopCoop.Net.Datagrams;

namespace CardShopCoop.Net.Networking
{
    /// <summary>
    /// Explicit values 0 to 2. Any is a value of its own, not a combination of the other two.
    /// </summary>
    public enum ActionPhase : int
    {
        BeforeStart = 0,
        Live = 1,
        Any = 2
    }

    public enum ConnectMode { Host, Join }
    public enum FieldKind { Text, Port, Password, Toggle, Number }
    public enum FieldId { IpAddress, Port, Password, Lobby, LobbyName, MaxPlayers, Public, AutoForward }
    // Lifecycle state of the host-owned port mapping (operations already gated by AutoForward live
    // in the backend/AutoPortMapping; this is the shared vocabulary for diagnostics/persisted status).
    public enum ForwardState
    {
        None,       // never attempted / no status recorded
        Mapped,     // active mapping (or known achieved a previous time)
        Declined    // the user or router declined automatic forwarding
    }

    public interface IBackendConnectCallbacks
    {
        void BearerReady(ConnectionId attempt, IDatagramTransport bearer);
        void Connected(ConnectionId attempt);
        /// <summary>
        /// Omitting retryable passes false.
        /// </summary>
        void Failed(ConnectionId attempt, string reason, bool retryable = false);
    }
}
