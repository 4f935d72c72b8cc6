/*
 * Contract for the current co-op session: role and session flags, the local, host and connected
 * peers, the player list with a change event, per-player state lookup, and three send scopes.
 */
using System;
using System.Collections.Generic;
using CardShopCoop.Net;

namespace CardShopCoop.Api
{
    public interface ICoopContext
    {
        bool IsHost { get; }
        bool IsClient { get; }
        bool InSession { get; }
        bool InGame { get; }

        ICoopPeer Self { get; }
        ICoopPeer Host { get; }
        IReadOnlyList<ICoopPeer> Peers { get; }
        IReadOnlyList<PlayerRef> Players { get; }
        event Action PlayersChanged;
        PlayerState GetPlayerState(PlayerRef player);
        void Send(INetMessage message);
        void Broadcast(INetMessage message);
        /// <summary>
        /// Sends to every peer except the given one.
        /// </summary>
        void BroadcastExcept(ICoopPeer peer, INetMessage message);
    }
}
