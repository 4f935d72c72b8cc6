/*
 * Supplies an in-memory network and a Game wrapper so that several plug-in instances can share one
 * test process. MemoryBackend hands out MemoryBearer objects: hosting makes a fresh host bearer,
 * and each join links a client bearer to the latest one through queued open, data and close
 * entries. Game starts a plug-in on its own manager object, and Use points the static API and
 * LocalPlayer.Current at that game before it acts. Frames pumps Update and OnGUI on every game in
 * turn, and Seen gathers handler output tagged with the context current at the time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BepInEx;
using CardShopCoop.Api;
using CardShopCoop.Net.Datagrams;
using CardShopCoop.Net.Networking;
using CardShopCoop.Runtime;
using CardShopCoop.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardShopCoop.Tests
{
    /// <summary>In-memory datagrams: a host bearer, and client bearers linked to it when they start.</summary>
    internal sealed class MemoryBearer : IDatagramTransport
    {
        /// <summary>
        /// A process-wide counter, so every peer handle is distinct; each link uses two.
        /// </summary>
        private static long _tokens;
        /// <summary>
        /// Null for a host bearer; a client bearer links to this host on Start.
        /// </summary>
        private readonly MemoryBearer _host;
        /// <summary>
        /// Keyed by this side's handle for a peer, holding the remote bearer and the handle the
        /// remote uses for this side, under which deliveries are filed.
        /// </summary>
        private readonly Dictionary<DatagramPeer, (MemoryBearer Remote, DatagramPeer Back)> _links =
            new Dictionary<DatagramPeer, (MemoryBearer Remote, DatagramPeer Back)>();
        /// <summary>
        /// Read only by Poll: Open marks a new peer, null Data a closed one, and anything else is a
        /// datagram.
        /// </summary>
        private readonly Queue<(DatagramPeer Peer, byte[] Data, bool Open)> _inbox = new Queue<(DatagramPeer, byte[], bool)>();

        internal MemoryBearer(MemoryBearer host = null) { _host = host; }

        public int MaxDatagramSize => 65536;
        public bool IsRunning { get; private set; }
        public event Action<DatagramPeer> PeerAvailable;
        public event Action<DatagramPeer, string> PeerClosed;

        public void Start()
        {
            IsRunning = true;
            if (_host == null) return;
            // toHost is how the client names the host, and toClient is how the host names the
            // client. The host learns of the client on its next Poll, but the client's
            // PeerAvailable is raised right here, so handlers must be attached before Start.
            DatagramPeer toHost = new DatagramPeer(++_tokens), toClient = new DatagramPeer(++_tokens);
            _links[toHost] = (_host, toClient);
            _host._links[toClient] = (this, toHost);
            _host._inbox.Enqueue((toClient, null, true));
            PeerAvailable?.Invoke(toHost);
        }

        public int Poll(int maxDatagrams, Action<DatagramPeer, ArraySegment<byte>> receive)
        {
            int count = 0;
            // Stops at maxDatagrams, once stopped, or when the inbox empties; open and close
            // notices count toward the total like datagrams.
            for (; count < maxDatagrams && IsRunning && _inbox.Count > 0; count++)
            {
                var (peer, data, open) = _inbox.Dequeue();
                if (open) PeerAvailable?.Invoke(peer);
                else if (data == null) PeerClosed?.Invoke(peer, "closed");
                else receive(peer, new ArraySegment<byte>(data));
            }
            return count;
        }

        public void Send(DatagramPeer peer, ArraySegment<byte> datagram)
        {
            // The datagram is copied, so the sender may reuse its buffer; a peer with no link gets
            // nothing.
            if (_links.TryGetValue(peer, out var link)) link.Remote._inbox.Enqueue((link.Back, datagram.ToArray(), false));
        }

        public void Close(DatagramPeer peer, string reason)
        {
            // Only the remote side is told, and it sees the fixed reason closed; this side raises
            // no PeerClosed.
            if (!_links.Remove(peer, out var link)) return;
            link.Remote._links.Remove(link.Back);
            link.Remote._inbox.Enqueue((link.Back, null, false));
        }

        public void Stop()
        {
            // Every link is closed first so each remote gets its notice; once stopped, entries
            // still queued here are no longer read.
            foreach (var peer in _links.Keys.ToList()) Close(peer, "stopped");
            IsRunning = false;
        }

        public void Dispose() => Stop();
    }

    /// <summary>A backend over MemoryBearer: a host attempt makes the host bearer, a join links to it.</summary>
    internal sealed class MemoryBackend : INetworkingBackend
    {
        /// <summary>
        /// The latest host's bearer; a join made before any host gets an unlinked bearer.
        /// </summary>
        internal static MemoryBearer HostBearer;
        internal BackendAvailability Availability = BackendAvailability.Yes;
        internal readonly List<string> Calls = new List<string>();
        internal IBackendConnectCallbacks Callbacks;
        internal ConnectionId Attempt;
        /// <summary>
        /// When set, Connect only records the attempt and callbacks, so a test can drive them
        /// itself.
        /// </summary>
        internal bool Manual;

        internal MemoryBackend(string name) { LocalUserName = name; }

        public string Id => "memory";
        public string DisplayName => "Memory";
        public IReadOnlyList<BackendAction> Actions => Array.Empty<BackendAction>();
        public ConnectionInfo ConnectionInfo => default;
        public ulong LocalUserId => 0;
        public string LocalUserName { get; }
        public event Action<INetworkingBackend, FieldValues> JoinRequested;

        internal void RequestJoin(FieldValues values) => JoinRequested?.Invoke(this, values);

        public Task<BackendAvailability> GetAvailabilityAsync() => Task.FromResult(Availability);
        public void Configure(FieldValues values) => Calls.Add("configure " + values[FieldId.IpAddress]);
        public IReadOnlyList<BackendField> GetFields(ConnectMode mode) => Array.Empty<BackendField>();
        public void Disconnect(ConnectionId attempt) => Calls.Add("disconnect");

        public void Connect(ConnectionId attempt, ConnectMode mode, FieldValues values, IBackendConnectCallbacks callbacks)
        {
            Calls.Add("connect " + mode);
            Attempt = attempt;
            Callbacks = callbacks;
            if (Manual) return;
            // BearerReady and Connected both fire before Connect returns.
            var bearer = mode == ConnectMode.Host ? HostBearer = new MemoryBearer() : new MemoryBearer(HostBearer);
            callbacks.BearerReady(attempt, bearer);
            callbacks.Connected(attempt);
        }
    }

    /// <summary>One game with the plug-in started in it, as the loader starts it.</summary>
    internal sealed class Game
    {
        internal readonly GameObject Manager = new GameObject("BepInEx_Manager");
        internal readonly LocalPlayer Local = new LocalPlayer();
        internal readonly MemoryBackend Backend;

        internal Game(string name, bool registerMod = true)
        {
            // Adding the component and sending Awake imitate the loader; CoopApi.Binding is read
            // straight afterwards, expecting the new plug-in to have set it.
            Manager.AddComponent(typeof(CoopPlugin));
            Manager.SendMessage("Awake");
            Binding = (CoopBinding)CoopApi.Binding;
            Backend = new MemoryBackend(name);
            // Registering the test assembly adds the test mod's handlers, which write to Seen.
            if (registerMod) CoopApi.Register(typeof(Game).Assembly);
        }

        internal CoopBinding Binding { get; }
        internal ICoopContext Context => Binding.Context;

        /// <summary>Makes this game the one whose plug-in the static API and the local player reach.</summary>
        internal Game Use()
        {
            // The API and the local player are static, so any action taken as a player needs Use
            // first; Frames calls it for each game it pumps.
            CoopApi.Binding = Binding;
            LocalPlayer.Current = Local;
            return this;
        }

        internal Game Host()
        {
            Use().Binding.Backends.Host(Backend, new FieldValues()).Wait();
            return this;
        }

        internal Game Join()
        {
            Use().Binding.Backends.Join(Backend, new FieldValues()).Wait();
            return this;
        }

        internal void Leave() => Use().Binding.Backends.Leave();

        /// <summary>Runs frames on every game in turn until their datagrams settle.</summary>
        internal static void Frames(params Game[] games)
        {
            // A fixed six passes rather than a check for empty inboxes, so an exchange that needs
            // more passes is left unfinished.
            for (int i = 0; i < 6; i++)
                foreach (var game in games)
                {
                    // Each game runs Update, then OnGUI, under its own Use, so per-frame work sees
                    // that game's binding and player.
                    game.Use().Manager.SendMessage("Update");
                    game.Manager.SendMessage("OnGUI");
                }
        }

        internal static void Reset()
        {
            // Seen and the alert are static and outlive any Game, so each test class calls this
            // from its constructor.
            CoopAlert.Dismiss();
            Seen.Clear();
        }

        /// <summary>What the test mod's handlers saw, each with the game that saw it.</summary>
        internal static readonly List<(ICoopContext Side, string What)> Seen = new List<(ICoopContext, string)>();

        /// <summary>
        /// Tags the entry with the context current at the call, so it lands on the right game only
        /// if Use was called for the game running the handler.
        /// </summary>
        internal static void See(string what) => Seen.Add((CoopApi.Context, what));

        /// <summary>
        /// Contexts are matched by reference, giving this game's entries in the order they were
        /// logged.
        /// </summary>
        internal List<string> SeenHere() => Seen.Where(entry => entry.Side == Context).Select(entry => entry.What).ToList();
    }
}
