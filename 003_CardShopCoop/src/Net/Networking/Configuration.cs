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
    public enum ForwardState { None, Mapped, Declined }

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
