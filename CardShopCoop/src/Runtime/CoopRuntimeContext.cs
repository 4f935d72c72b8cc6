/*
 * Runs a coop session over a datagram bearer that a backend hands to Start. Tick is called each
 * frame: it polls up to 256 datagrams and then sends the local player's state. Receive splits each
 * datagram at its first line break into a registered type name and JSON, deserializes it, and
 * passes it to Handle. Handle drives the handshake states, runs host-side action validation,
 * relays global information and player state, and gives everything else to the [MessageHandler]
 * methods through Dispatch. The host owns player and connection ids and the roster, and clients
 * rebuild their player list from each RosterMessage. Stop clears every collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CardShopCoop.Api;
using CardShopCoop.Attributes;
using CardShopCoop.Modules.Actions;
using CardShopCoop.Modules.World;
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Datagrams;
using CardShopCoop.Net.Messages;
using CardShopCoop.UI;
using Newtonsoft.Json;

namespace CardShopCoop.Runtime
{
    /// <summary>
    /// The session over the bearer a backend hands over: one message per datagram, its registered
    /// type name, a line break, then its JSON.
    /// </summary>
    internal sealed class CoopRuntimeContext : ICoopContext
    {
        /// <summary>
        /// At most this many datagrams are handed to Receive in one Tick.
        /// </summary>
        private const int DatagramsPerFrame = 256;
        /// <summary>
        /// Shared by every context. Each Start takes the next value, so a PlayerRef from an earlier
        /// session fails the generation check in GetPlayerState.
        /// </summary>
        private static int _generations;

        private readonly CoopBinding _binding;
        /// <summary>
        /// Only endpoints in this map are received from (Receive) or sent to (Deliver).
        /// </summary>
        private readonly Dictionary<DatagramPeer, CoopPeer> _connections = new Dictionary<DatagramPeer, CoopPeer>();
        /// <summary>
        /// Remote peers only; self is never added. On a client, OnPeerAvailable keeps this to at
        /// most one entry, the host.
        /// </summary>
        private readonly List<CoopPeer> _peers = new List<CoopPeer>();
        private readonly List<PlayerRef> _players = new List<PlayerRef>();
        /// <summary>
        /// Keyed by player id, kept alongside _players: AddPlayer, ApplyRoster and Drop add and
        /// remove entries together.
        /// </summary>
        private readonly Dictionary<int, PlayerState> _states = new Dictionary<int, PlayerState>();
        /// <summary>
        /// Action ids that Reject recorded while an action was being handled; HostAction reads each
        /// entry and removes it before it returns.
        /// </summary>
        private readonly HashSet<Guid> _rejected = new HashSet<Guid>();
        private IDatagramTransport _bearer;
        private CoopPeer _self;
        private int _generation;
        /// <summary>
        /// Both counters are reset by Start. The host is always player 1, and connection ids start
        /// at 1 because 0 stands for the host itself.
        /// </summary>
        private int _lastPlayerId;
        private int _lastConnectionId;

        internal CoopRuntimeContext(CoopBinding binding) { _binding = binding; }

        public bool IsHost { get; private set; }
        public bool IsClient => InSession && !IsHost;
        public bool InSession => _bearer != null;
        /// <summary>
        /// The host is in game for the whole session; a client is in game only once JoinedMessage
        /// has set its host peer to FullyJoined.
        /// </summary>
        public bool InGame => InSession && (IsHost || Host?.State == ConnectionState.FullyJoined);
        public ICoopPeer Self => _self;
        /// <summary>
        /// On a client the host is the single entry of _peers, or null until the bearer reports it.
        /// </summary>
        public ICoopPeer Host => IsHost ? _self : _peers.FirstOrDefault();
        public IReadOnlyList<ICoopPeer> Peers => _peers;
        public IReadOnlyList<PlayerRef> Players => _players;
        public event Action PlayersChanged;

        /// <summary>
        /// Gives null for a ref of another session's generation, or for a player no longer listed.
        /// </summary>
        public PlayerState GetPlayerState(PlayerRef player)
            => player != null && player.SessionGeneration == _generation && _players.Contains(player) &&
               _states.TryGetValue(player.Id, out var state) ? state : null;

        internal void Start(IDatagramTransport bearer, bool host, string selfName)
        {
            // Ends any running session without sending LeaveMessage, so one context never holds
            // two bearers.
            Stop(false);
            _bearer = bearer;
            IsHost = host;
            // Example: a second Start in the process sets _generation to 2, and refs stamped 1
            // stop resolving.
            _generation = ++_generations;
            _lastPlayerId = _lastConnectionId = 0;
            _self = new CoopPeer(this, default, 0, host, true) { Name = selfName, State = ConnectionState.FullyJoined };
            // Only the host takes a player id here; a client gets its id from WelcomeMessage.
            if (host) AddPlayer(_self, ++_lastPlayerId);
            // Subscribed before bearer.Start, because a bearer can raise PeerAvailable during
            // Start, as a joining UdpBearer does for the host.
            bearer.PeerAvailable += OnPeerAvailable;
            bearer.PeerClosed += OnPeerClosed;
            _binding.SessionStarted();
            if (!bearer.IsRunning) bearer.Start();
        }

        /// <summary>Ends the session; with tell, the other side hears that this side leaves.</summary>
        internal void Stop(bool tell)
        {
            var bearer = _bearer;
            if (bearer == null) return;
            // Must run while _bearer is still set, because Deliver sends nothing once it is null.
            if (tell) Broadcast(new LeaveMessage());
            _bearer = null;
            IsHost = false;
            bearer.PeerAvailable -= OnPeerAvailable;
            bearer.PeerClosed -= OnPeerClosed;
            // Peers are marked Disconnected before the lists are cleared, so references held
            // elsewhere see the final state.
            foreach (var peer in _peers) peer.State = ConnectionState.Disconnected;
            foreach (var state in _states.Values) state.MarkUnavailable();
            _peers.Clear();
            _connections.Clear();
            _players.Clear();
            _states.Clear();
            _rejected.Clear();
            // The handlers were removed above, so nothing the bearer raises while disposing
            // reaches this context.
            bearer.Dispose();
            PlayersChanged?.Invoke();
            _binding.SessionStopped();
        }

        internal void Tick()
        {
            // Incoming datagrams are handled before this frame's own state goes out.
            _bearer?.Poll(DatagramsPerFrame, Receive);
            SendLocalState();
        }

        private void OnPeerAvailable(DatagramPeer endpoint)
        {
            // A repeated endpoint is ignored. A client accepts only the first endpoint, which it
            // treats as the host.
            if (_connections.ContainsKey(endpoint) || (!IsHost && _peers.Count > 0)) return;
            // Only the host numbers connections. The peer's IsHost is the opposite of this side's,
            // because a client's only peer is the host.
            var peer = new CoopPeer(this, endpoint, IsHost ? ++_lastConnectionId : 0, !IsHost, false)
            {
                State = ConnectionState.Connected
            };
            _connections[endpoint] = peer;
            _peers.Add(peer);
            // The host waits for the client's HelloMessage. The client opens the handshake itself
            // and moves to Handshaking.
            if (IsHost) return;
            peer.Send(new HelloMessage { Name = _self.Name });
            peer.State = ConnectionState.Handshaking;
        }

        private void OnPeerClosed(DatagramPeer endpoint, string reason)
        {
            if (_connections.TryGetValue(endpoint, out var peer)) Drop(peer, reason);
        }

        private void Receive(DatagramPeer endpoint, ArraySegment<byte> datagram)
        {
            // Datagrams from endpoints with no connection are dropped.
            if (!_connections.TryGetValue(endpoint, out var peer)) return;
            var text = Encoding.UTF8.GetString(datagram.Array, datagram.Offset, datagram.Count);
            int split = text.IndexOf('\n');
            // With no line break there is no type name, so the datagram counts as unregistered.
            var type = split < 0 ? null : _binding.FindType(text.Substring(0, split));
            if (type == null || !typeof(INetMessage).IsAssignableFrom(type))
            {
                // The warning key is the type name, or the whole text when there is no line break.
                CoopLog.WarnOnce("wire:type:" + (split < 0 ? text : text.Substring(0, split)),
                    "coop: dropped a datagram of an unregistered message type.");
                return;
            }
            // The JSON starts just after the first line break; the type found above tells
            // JsonConvert what to build.
            Handle(peer, (INetMessage)JsonConvert.DeserializeObject(text.Substring(split + 1), type));
        }

        private void Handle(CoopPeer peer, INetMessage message)
        {
            // Cases are tried in order. A message whose guard fails goes on to the later cases
            // and, if none matches, to Dispatch at the end.
            switch (message)
            {
                // Requiring the Connected state means only a peer that has not been admitted yet
                // is admitted.
                case HelloMessage hello when IsHost && peer.State == ConnectionState.Connected:
                    Admit(peer, hello.Name);
                    return;
                case WelcomeMessage welcome when !IsHost:
                    // The client's own PlayerRef carries the id the host assigned and this
                    // session's generation.
                    _self.Player = new PlayerRef(welcome.PlayerId, _generation, _self.Name, false, true);
                    peer.State = ConnectionState.Transferring;
                    return;
                case JoinedMessage _ when !IsHost:
                    // This makes InGame true on the client before the OnFullyJoined methods run.
                    peer.State = ConnectionState.FullyJoined;
                    _binding.InvokeAll(typeof(OnFullyJoinedAttribute), null);
                    return;
                case RosterMessage roster when !IsHost:
                    ApplyRoster(roster);
                    return;
                case LeaveMessage _:
                    Drop(peer, "left the session");
                    return;
                case GlobalInformationMessage global:
                    ReceiveGlobal(peer, global);
                    return;
                case PlayerStateMessage state:
                    ReceiveState(peer, state);
                    return;
                case ActionRollbackMessage rollback:
                    ActionLedger.Rollback(rollback.ActionId, rollback.Undo);
                    return;
                case ActionResponseMessage response:
                    // The pending action is settled with the response first, then the response's
                    // own handlers run.
                    _binding.Settle(response.ActionId, response, null);
                    Dispatch(peer, message);
                    return;
                case ActionMessage action:
                    // Handlers can read the peer the action came from.
                    action.Peer = peer;
                    if (IsHost) HostAction(peer, action);
                    else _binding.Settle(action.ActionId, null, () => ApplyAction(peer, action));
                    return;
            }
            Dispatch(peer, message);
        }

        /// <summary>Host side: the handshake, the transfer of the current values, then the roster.</summary>
        private void Admit(CoopPeer peer, string name)
        {
            // The host moves the peer through Handshaking and Transferring within this one call.
            // The messages sent in between let the client follow the same steps.
            peer.Name = name;
            peer.State = ConnectionState.Handshaking;
            AddPlayer(peer, ++_lastPlayerId);
            peer.Send(new WelcomeMessage { PlayerId = peer.Player.Id });
            peer.State = ConnectionState.Transferring;
            // After WelcomeMessage and before JoinedMessage, the client receives every current
            // global value, so it has them by the time it counts as joined.
            foreach (var global in _binding.Globals) peer.Send(GlobalMessage(global.Key, global.Value));
            peer.Send(new JoinedMessage());
            peer.State = ConnectionState.FullyJoined;
            // Broadcast to every peer, so clients already present also learn about the new player.
            SendRoster();
            _binding.InvokeAll(typeof(OnClientJoinedAttribute), null, peer);
        }

        private void AddPlayer(CoopPeer peer, int playerId)
        {
            peer.Player = new PlayerRef(playerId, _generation, peer.Name, peer.IsHost, peer.IsSelf);
            _players.Add(peer.Player);
            // The player's state is created here with the self flag, and GetPlayerState reads it
            // from here.
            _states[playerId] = new PlayerState(playerId, peer.IsSelf);
            PlayersChanged?.Invoke();
        }

        private void SendRoster()
        {
            // Ids and Names are parallel arrays in the host's player order; ApplyRoster reads them
            // by index.
            Broadcast(new RosterMessage
            {
                HostId = _self.Player.Id,
                Ids = _players.Select(player => player.Id).ToArray(),
                Names = _players.Select(player => player.Name).ToArray()
            });
        }

        private void ApplyRoster(RosterMessage roster)
        {
            // The id is 0 before WelcomeMessage arrives; ids start at 1, so no roster entry then
            // matches self.
            var selfId = _self.Player?.Id ?? 0;
            var players = new List<PlayerRef>();
            for (int i = 0; i < roster.Ids.Length; i++)
            {
                int id = roster.Ids[i];
                // An existing PlayerRef is reused by id, so references held elsewhere stay valid
                // and get updated. Example: with Ids [1,2,3], HostId 1 and self 2, player 1 is
                // marked host, 2 self, and 3 is created if new.
                var player = _players.Find(known => known.Id == id) ?? (id == selfId ? _self.Player : null) ??
                             new PlayerRef(id, _generation, null, false, false);
                player.Update(roster.Names[i], id == roster.HostId, id == selfId, true);
                if (!_states.ContainsKey(id)) _states[id] = new PlayerState(id, id == selfId);
                players.Add(player);
            }
            // Players missing from the new roster lose their state, which is marked unavailable
            // first.
            foreach (var gone in _players.Except(players))
                if (_states.Remove(gone.Id, out var state)) state.MarkUnavailable();
            _players.Clear();
            _players.AddRange(players);
            var host = (CoopPeer)Host;
            // The host peer's Player and Name follow the roster entry for HostId.
            host.Player = players.Find(player => player.Id == roster.HostId);
            host.Name = host.Player?.Name;
            PlayersChanged?.Invoke();
        }

        /// <summary>
        /// A peer leaves or its connection closes. The host drops it from the roster; a client that
        /// loses the host loses the session.
        /// </summary>
        private void Drop(CoopPeer peer, string reason)
        {
            // A peer already removed makes the call a no-op. _connections loses the endpoint
            // before Close, so a PeerClosed that Close raises finds no connection in OnPeerClosed
            // and does not call Drop again.
            if (!_peers.Remove(peer)) return;
            peer.State = ConnectionState.Disconnecting;
            _connections.Remove(peer.Endpoint);
            _bearer.Close(peer.Endpoint, reason);
            peer.State = ConnectionState.Disconnected;
            if (!IsHost)
            {
                CoopAlert.Show("Session lost", (peer.Name ?? "The host") + ": " + reason);
                // A client has no other peer, so losing the host ends the session without sending
                // LeaveMessage.
                Stop(false);
                return;
            }
            // Only the host gets here. It removes the player and its state, then sends the shorter
            // roster to the clients that remain.
            if (peer.Player != null && _players.Remove(peer.Player))
            {
                if (_states.Remove(peer.Player.Id, out var state)) state.MarkUnavailable();
                PlayersChanged?.Invoke();
                SendRoster();
            }
            _binding.InvokeAll(typeof(OnClientDisconnectedAttribute), null, peer);
        }

        public void Send(INetMessage message)
        {
            // On the host the message goes to its own handlers and is not sent to anyone.
            if (IsHost) Dispatch(_self, message);
            else Host?.Send(message);
        }

        public void Broadcast(INetMessage message) => BroadcastExcept(null, message);

        /// <summary>
        /// A null peer excludes no one. Self is never in _peers, so the host's own handlers never
        /// see a broadcast.
        /// </summary>
        public void BroadcastExcept(ICoopPeer peer, INetMessage message)
        {
            // With no peers, Encode and its registration check are skipped.
            if (_peers.Count == 0) return;
            var datagram = Encode(message);
            // The message is encoded once and the same datagram is reused. The loop runs over a
            // copy, so _peers can change during delivery.
            foreach (var other in _peers.ToArray())
                if (other != peer) Deliver(other, message, datagram);
        }

        internal void SendTo(CoopPeer peer, INetMessage message) => Deliver(peer, message, Encode(message));

        /// <summary>The datagram of a message: its registered type name, a line break, its JSON.</summary>
        private ArraySegment<byte> Encode(INetMessage message)
        {
            // An unregistered type throws here, before anything is sent.
            if (message == null) throw new ArgumentNullException(nameof(message));
            var type = message.GetType();
            if (!_binding.IsRegistered(type))
                throw new InvalidOperationException(type.FullName + " is not a [NetworkMessage] of a registered assembly.");
            // FullName is the name Receive resolves with FindType on the other side.
            return new ArraySegment<byte>(Encoding.UTF8.GetBytes(type.FullName + "\n" + JsonConvert.SerializeObject(message)));
        }

        private void Deliver(CoopPeer peer, INetMessage message, ArraySegment<byte> datagram)
        {
            // A remote peer whose connection is gone, or a stopped session, gets nothing.
            if (peer.IsSelf) Dispatch(peer, message);
            else if (_bearer != null && _connections.ContainsKey(peer.Endpoint)) _bearer.Send(peer.Endpoint, datagram);
        }

        /// <summary>Host side: sends ActionRollbackMessage to that connection.</summary>
        internal void Reject(int connectionId, Guid actionId)
        {
            // Recorded even when no peer has that connection id, so HostAction still skips
            // applying and broadcasting the action.
            _rejected.Add(actionId);
            var peer = _peers.FirstOrDefault(candidate => candidate.ConnectionId == connectionId);
            peer?.Send(new ActionRollbackMessage { ActionId = actionId });
        }

        /// <summary>Calls the [MessageHandler] methods of the message's type; gives their results.</summary>
        private List<object> Dispatch(ICoopPeer peer, INetMessage message)
        {
            // The first matching case supplies the id, so an ActionMessage that also implements
            // IPredictedMessage gives its ActionId. Messages with no id get Guid.Empty.
            var actionId = message switch
            {
                ActionMessage action => action.ActionId,
                ActionResponseMessage response => response.ActionId,
                ActionRollbackMessage rollback => rollback.ActionId,
                WorldIntentMessage intent => intent.ActionId,
                WorldStateMessage state => state.ActionId,
                IPredictedMessage predicted => predicted.PredictionId,
                _ => Guid.Empty
            };
            // Each method whose attribute targets this message type is invoked; their return
            // values come back as the list.
            return _binding.InvokeAll(typeof(MessageHandlerAttribute), message.GetType(), message,
                new CoopMessageContext(peer, InGame, actionId));
        }

        /// <summary>
        /// Host side: the validators decide, the handlers (or the message's OnApply) apply, the other
        /// clients apply it and the sender gets the response, or the action back as its answer.
        /// </summary>
        private void HostAction(CoopPeer sender, ActionMessage action)
        {
            var type = action.GetType();
            var context = new CoopMessageContext(sender, InGame, action.ActionId);
            // The first denial rejects the action and stops the remaining validators.
            foreach (var validation in _binding.InvokeAll(typeof(IntentValidatorAttribute), type, action, context).OfType<IntentValidation>())
            {
                if (validation.Allowed) continue;
                CoopPlugin.Log?.LogWarning("action " + type.Name + " from " + sender + " denied: " + validation.Reason);
                Reject(sender.ConnectionId, action.ActionId);
                break;
            }
            // Starts as Applied. Each ActionOutcome result replaces it until a Reject arrives, and
            // results after that are ignored. Example: results Applied, Reject("full"), Applied
            // end as Reject("full").
            var outcome = ActionOutcome.Applied();
            if (!_rejected.Contains(action.ActionId))
                ActionLedger.AckOrApply(action.ActionId, () =>
                {
                    foreach (var result in ApplyAction(sender, action).OfType<ActionOutcome>())
                        if (outcome.Disposition != ActionDisposition.Reject) outcome = result;
                });
            // A rejecting outcome with a response sends that response, marked Rejected; without
            // one, a rollback is sent.
            if (outcome.Disposition == ActionDisposition.Reject)
            {
                CoopPlugin.Log?.LogWarning("action " + type.Name + " from " + sender + " rejected: " + outcome.Reason);
                if (outcome.Response == null) Reject(sender.ConnectionId, action.ActionId);
                else Answer(sender, outcome.Response, action.ActionId, true);
                _rejected.Remove(action.ActionId);
                return;
            }
            // Actions rejected through Reject, by a validator or during apply, end here without
            // being broadcast.
            if (_rejected.Remove(action.ActionId)) return;
            BroadcastExcept(sender, action);
            // The sender is answered with the response, or with its own action echoed back as
            // confirmation.
            if (outcome.Response != null) Answer(sender, outcome.Response, action.ActionId, false);
            else sender.Send(action);
        }

        private static void Answer(CoopPeer sender, ActionResponseMessage response, Guid actionId, bool rejected)
        {
            response.ActionId = actionId;
            response.Rejected = rejected;
            sender.Send(response);
        }

        /// <summary>The [MessageHandler] methods of the action's type apply it; with none, its OnApply.</summary>
        private List<object> ApplyAction(CoopPeer sender, ActionMessage action)
        {
            // Handlers take precedence. OnApply returns no results, so HostAction keeps its
            // Applied outcome.
            if (_binding.Methods(typeof(MessageHandlerAttribute), action.GetType()).Count > 0) return Dispatch(sender, action);
            action.OnApply();
            return new List<object>();
        }

        internal void PublishGlobal(Type informationType, object information)
        {
            // Outside a session the value is only local and nothing is sent.
            if (InSession) Broadcast(GlobalMessage(informationType, information));
        }

        private static GlobalInformationMessage GlobalMessage(Type informationType, object information)
            => new GlobalInformationMessage
            {
                Type = informationType.FullName,
                Json = information == null ? null : JsonConvert.SerializeObject(information)
            };

        /// <summary>
        /// A client applies what the host publishes. The host applies a client's change of a type
        /// that is not host-only and publishes it to the other clients.
        /// </summary>
        private void ReceiveGlobal(CoopPeer sender, GlobalInformationMessage message)
        {
            var type = _binding.FindType(message.Type);
            // Unknown types are ignored. The host refuses client changes to host-only types; a
            // client applies whatever the host publishes.
            if (type == null || (IsHost && type.IsDefined(typeof(HostOnlyInformationAttribute), false))) return;
            _binding.ApplyGlobal(type, message.Json == null ? null : JsonConvert.DeserializeObject(message.Json, type));
            // The host relays accepted changes to every client except the one that sent them.
            if (IsHost) BroadcastExcept(sender, message);
        }

        /// <summary>
        /// Reads the game's local player into this side's state and sends it on: a client to the
        /// host once joined, the host to every client.
        /// </summary>
        private void SendLocalState()
        {
            var local = LocalPlayer.Current;
            // Nothing is sent until this side has joined and its own state exists.
            if (local == null || !InGame || _self.Player == null || !_states.TryGetValue(_self.Player.Id, out var state)) return;
            // The local values are also stored in this side's own PlayerState, next to the remote
            // ones.
            state.SetLocalState(local.Position, local.Yaw, local.CameraPosition, local.CameraRotation, local.Speed, local.Crouching);
            state.SetHold(local.Hold, local.HoldTypes, local.HoldCards);
            state.SetModel(local.IsFemale, local.ModelIndex);
            // On a client this reaches only the host, its single peer.
            Broadcast(new PlayerStateMessage
            {
                PlayerId = _self.Player.Id,
                Position = local.Position,
                Yaw = local.Yaw,
                CameraPosition = local.CameraPosition,
                CameraRotation = local.CameraRotation,
                Speed = local.Speed,
                Crouching = local.Crouching,
                Hold = local.Hold,
                HoldTypes = local.HoldTypes,
                HoldCards = local.HoldCards,
                IsFemale = local.IsFemale,
                ModelIndex = local.ModelIndex
            });
        }

        /// <summary>The host takes a client's state as that client's and passes it on to the others.</summary>
        private void ReceiveState(CoopPeer sender, PlayerStateMessage message)
        {
            if (IsHost)
            {
                if (sender.Player == null) return;
                // The id is overwritten with the sender's own, so a client's state is always
                // stored under its own player whatever id it sent.
                message.PlayerId = sender.Player.Id;
                BroadcastExcept(sender, message);
            }
            // The host falls through and stores the state too. A message about this side's own
            // player is ignored.
            if (message.PlayerId == _self.Player?.Id || !_states.TryGetValue(message.PlayerId, out var state)) return;
            state.SetRemoteState(message.Position, message.Yaw, message.CameraPosition, message.CameraRotation,
                message.Speed, message.Crouching);
            state.SetHold(message.Hold, message.HoldTypes, message.HoldCards);
            state.SetModel(message.IsFemale, message.ModelIndex);
        }
    }
}
