/*
 * Contract for one connected peer: name, connection state, role flags, its player handle and
 * direct send.
 */
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;

namespace CardShopCoop.Api
{
    public interface ICoopPeer
    {
        string Name { get; }
        ConnectionState State { get; }
        bool IsHost { get; }
        bool IsSelf { get; }
        PlayerRef Player { get; }
        void Send(INetMessage message);
    }
}
