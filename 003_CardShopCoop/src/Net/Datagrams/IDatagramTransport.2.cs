using System;
using CardShopCoop.Net.Protocol;

namespace CardShopCoop.Net.Datagrams
{
    public interface IDatagramTransport : IDisposable
    {
        int MaxDatagramSize { get; }
        bool IsRunning { get; }
        event Action<DatagramPeer> PeerAvailable;
        event Action<DatagramPeer, string> PeerClosed;
        void Start();
        int Poll(int maxDatagrams, Action<DatagramPeer, ArraySegment<byte>> receive);
        void Send(DatagramPeer peer, ArraySegment<byte> datagram);
        void Close(DatagramPeer peer, string reason);
        void Stop();
    }
}
