/*
 * Connection lifecycle states, from connected through handshake, transfer and full join to
 * disconnection.
 */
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
