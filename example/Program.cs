/*
 * Hosts the plug-in outside the game. It loads the CardShopCoop assembly, puts its [BepInPlugin]
 * type on a GameObject, sends Awake, then sends Update and OnGUI roughly every 16 ms. A background
 * thread feeds standard input lines into a blocking queue that the frame loop drains. With three
 * or more arguments, StartChat registers this assembly's messages and a UDP backend, then hosts or
 * joins. Each line typed in a session is broadcast as a ChatLine and printed by OnChat on the
 * receiving side. UdpBearer maps socket endpoints to numbered DatagramPeer tokens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BepInEx;
using CardShopCoop.Api;
using CardShopCoop.Attributes;
using CardShopCoop.Net;
using CardShopCoop.Net.Datagrams;
using CardShopCoop.Net.Networking;
using CardShopCoop.Runtime;
using UnityEngine;
using Settings = CardShopCoop.Net.Networking.Settings;

namespace CardShopCoop.Example
{
    /// <summary>
    /// Does what the game's loader does: creates the plug-in on a GameObject, calls Awake, then runs
    /// frames until standard input ends. With "host ADDRESS PORT [NAME]" or "join ADDRESS PORT NAME"
    /// it is also a small mod: a chat over a UDP backend, each typed line broadcast.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // First throws when no type in the assembly carries [BepInPlugin].
            var pluginType = Assembly.Load("CardShopCoop").GetTypes().First(type => type.IsDefined(typeof(BepInPlugin)));
            var manager = new GameObject("BepInEx_Manager");
            manager.AddComponent(pluginType);
            manager.SendMessage("Awake");

            // The reader thread is a background thread, so a pending ReadLine does not keep the
            // process alive after Main returns.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            if (args.Length >= 3) StartChat(args);
            // The loop ends once input has closed and every queued line has been taken.
            while (!lines.IsCompleted)
            {
                while (lines.TryTake(out var line))
                    if (CoopApi.Context.InSession) CoopApi.Context.Broadcast(new ChatLine { Text = line });
                manager.SendMessage("Update");
                manager.SendMessage("OnGUI");
                // About 60 frames a second.
                Thread.Sleep(16);
            }
            if (args.Length >= 3) ((CoopBinding)CoopApi.Binding).Backends.Leave();
        }

        private static void StartChat(string[] args)
        {
            // Registering first makes ChatLine a registered message before any message is encoded.
            CoopApi.Register(typeof(Program).Assembly);
            // The fourth argument is the player name; without it the name is "Host".
            var backend = new UdpBackend(args.Length > 3 ? args[3] : "Host");
            CoopApi.RegisterNetworkingBackend(backend);
            CoopApi.Context.PlayersChanged += () =>
                Console.WriteLine("players: " + string.Join(", ", CoopApi.Context.Players));
            var values = new FieldValues { [FieldId.IpAddress] = args[1], [FieldId.Port] = args[2] };
            var selector = ((CoopBinding)CoopApi.Binding).Backends;
            // args[0] chooses the mode; Wait blocks until hosting or joining has finished.
            if (args[0] == "host") selector.Host(backend, values).Wait();
            else selector.Join(backend, values).Wait();
        }

        /// <summary>
        /// Called with the peer that left, through the context's Drop.
        /// </summary>
        [OnClientDisconnected]
        private static void OnLeft(ICoopPeer peer) => Console.WriteLine(peer.Name + " left");

        /// <summary>
        /// Found by its attribute and its ChatLine parameter; the context supplies the sending
        /// peer.
        /// </summary>
        [MessageHandler]
        private static void OnChat(ChatLine line, CoopMessageContext context)
            => Console.WriteLine(context.Peer.Name + ": " + line.Text);
    }

    [NetworkMessage]
    public sealed class ChatLine : INetMessage
    {
        /// <summary>
        /// Newtonsoft serializes this public field into the datagram's JSON.
        /// </summary>
        public string Text;
    }

    /// <summary>A backend whose bearer is UDP on the address and port of its fields.</summary>
    public sealed class UdpBackend : INetworkingBackend
    {
        private UdpBearer _bearer;

        public UdpBackend(string userName) { LocalUserName = userName; }

        public string Id => "udp";
        public string DisplayName => "Direct UDP";
        public IReadOnlyList<BackendAction> Actions => Array.Empty<BackendAction>();
        /// <summary>
        /// Reports connected for as long as a bearer exists.
        /// </summary>
        public ConnectionInfo ConnectionInfo => new ConnectionInfo(_bearer != null, false, "udp");
        public ulong LocalUserId => 0;
        public string LocalUserName { get; }
        /// <summary>
        /// The accessors do nothing, so this event is never raised.
        /// </summary>
        public event Action<INetworkingBackend, FieldValues> JoinRequested { add { } remove { } }

        public Task<BackendAvailability> GetAvailabilityAsync() => Task.FromResult(BackendAvailability.Yes);

        public void Configure(FieldValues values) { }

        public IReadOnlyList<BackendField> GetFields(ConnectMode mode) => new[]
        {
            new BackendField(FieldId.IpAddress, "Address", FieldKind.Text, "127.0.0.1", true),
            new BackendField(FieldId.Port, "Port", FieldKind.Port, Settings.ConnectionInfo.DefaultPort.ToString(), true)
        };

        public void Connect(ConnectionId attempt, ConnectMode mode, FieldValues values, IBackendConnectCallbacks callbacks)
        {
            // Only a literal IP address is accepted; TryParse does not resolve host names.
            if (!IPAddress.TryParse(values[FieldId.IpAddress], out var address))
            {
                callbacks.Failed(attempt, "\"" + values[FieldId.IpAddress] + "\" is not an IP address.");
                return;
            }
            // A missing port field falls back to the default port.
            var endpoint = new IPEndPoint(address, values.GetInt(FieldId.Port, Settings.ConnectionInfo.DefaultPort));
            _bearer = new UdpBearer(endpoint, mode == ConnectMode.Host);
            callbacks.BearerReady(attempt, _bearer);
            // UDP has no handshake, so the attempt reports ready and connected at once; the
            // session's Hello and Welcome messages do the joining.
            callbacks.Connected(attempt);
        }

        public void Disconnect(ConnectionId attempt)
        {
            _bearer?.Dispose();
            _bearer = null;
        }
    }

    /// <summary>
    /// Datagrams over one UDP socket. The host's peers are the addresses it hears from; a joining
    /// side has one peer, the host's address.
    /// </summary>
    public sealed class UdpBearer : IDatagramTransport
    {
        /// <summary>
        /// IPv4 only.
        /// </summary>
        private readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        /// <summary>
        /// Two maps give the lookup in both directions: endpoint to peer for receiving, peer to
        /// endpoint for sending.
        /// </summary>
        private readonly Dictionary<EndPoint, DatagramPeer> _peers = new Dictionary<EndPoint, DatagramPeer>();
        private readonly Dictionary<DatagramPeer, EndPoint> _endpoints = new Dictionary<DatagramPeer, EndPoint>();
        /// <summary>
        /// One buffer is reused for every datagram, so a segment handed to receive is valid only
        /// during that call.
        /// </summary>
        private readonly byte[] _buffer = new byte[65536];
        private readonly IPEndPoint _endpoint;
        private readonly bool _host;
        private long _tokens;

        public UdpBearer(IPEndPoint endpoint, bool host)
        {
            _endpoint = endpoint;
            _host = host;
        }

        /// <summary>
        /// 65535 minus the 8-byte UDP header and the 20-byte IPv4 header.
        /// </summary>
        public int MaxDatagramSize => 65507;
        public bool IsRunning { get; private set; }
        public event Action<DatagramPeer> PeerAvailable;
        public event Action<DatagramPeer, string> PeerClosed;

        public void Start()
        {
            // The host listens on the given address and port; a joining side binds an ephemeral
            // port.
            _socket.Bind(_host ? _endpoint : new IPEndPoint(IPAddress.Any, 0));
            IsRunning = true;
            // The joining side's only peer is the host's endpoint, announced as soon as the bearer
            // starts.
            if (!_host) Add(_endpoint);
        }

        public int Poll(int maxDatagrams, Action<DatagramPeer, ArraySegment<byte>> receive)
        {
            int count = 0;
            // Checking Available first keeps ReceiveFrom from blocking the frame.
            while (IsRunning && count < maxDatagrams && _socket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length = _socket.ReceiveFrom(_buffer, ref from);
                if (!_peers.TryGetValue(from, out var peer))
                {
                    // A joining side drops datagrams from other addresses. The host adds each new
                    // sender, so PeerAvailable creates the connection before its first datagram is
                    // delivered.
                    if (!_host) continue;
                    peer = Add(from);
                }
                count++;
                receive(peer, new ArraySegment<byte>(_buffer, 0, length));
            }
            return count;
        }

        public void Send(DatagramPeer peer, ArraySegment<byte> datagram)
        {
            // The segment is copied into a new array for SendTo; an unknown peer gets nothing.
            if (_endpoints.TryGetValue(peer, out var endpoint)) _socket.SendTo(datagram.ToArray(), endpoint);
        }

        public void Close(DatagramPeer peer, string reason)
        {
            // An unknown peer is a no-op. Both mappings go before PeerClosed is raised.
            if (!_endpoints.Remove(peer, out var endpoint)) return;
            _peers.Remove(endpoint);
            PeerClosed?.Invoke(peer, reason);
        }

        public void Stop()
        {
            IsRunning = false;
            _socket.Close();
        }

        public void Dispose() => Stop();

        private DatagramPeer Add(EndPoint endpoint)
        {
            // Tokens start at 1 and are never reused while this bearer lives.
            var peer = new DatagramPeer(++_tokens);
            _peers[endpoint] = peer;
            _endpoints[peer] = endpoint;
            PeerAvailable?.Invoke(peer);
            return peer;
        }
    }
}
