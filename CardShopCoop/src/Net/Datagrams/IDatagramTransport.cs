/*
 * Contract for a disposable datagram transport: start and stop, batch polling with a receive
 * callback, send and close per peer, and events for peers appearing or closing with a reason.
 */
using System;

namespace CardShopCoop.Net.Datagrams
{
    public interface IDatagramTransport : IDisposable
    {
        int MaxDatagramSize { get; }
        bool IsRunning { get; }
        event Action<DatagramPeer> PeerAvailable;
        event Action<DatagramPeer, string> PeerClosed;
        void Start();
        /// <summary>
        /// The int result and maxDatagrams cap describe a batch of received datagrams, each handed
        /// to the callback with its peer.
        /// </summary>
        int Poll(int maxDatagrams, Action<DatagramPeer, ArraySegment<byte>> receive);
        void Send(DatagramPeer peer, ArraySegment<byte> datagram);
        void Close(DatagramPeer peer, string reason);
        void Stop();
    }
}
