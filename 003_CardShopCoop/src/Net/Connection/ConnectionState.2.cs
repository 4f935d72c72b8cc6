namespace CardShopCoop.Net.Connection
{
    public enum ConnectionState
    {
        Connected,
        Handshaking,
        Transferring,
        FullyJoined,
        Disconnecting,
        Disconnected
    }
}
