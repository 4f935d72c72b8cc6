using System;
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;
using UnityEngine;

namespace CardShopCoop.Api
{
    public sealed class CoopMessageContext
    {
        public ICoopPeer Peer { get; }
        public bool InGame { get; }
        public Guid ActionId { get; }

        /// <summary>
        /// ActionId defaults to Guid.Empty for messages that carry no action id.
        /// </summary>
        internal CoopMessageContext(ICoopPeer peer, bool inGame, Guid actionId = default)
        {
            Peer = peer;
            InGame = inGame;
            ActionId = actionId;
        }

        /// <summary>
        /// False when there is no peer. Only the states past the handshake, Transferring and FullyJoined, count.
        /// </summary>
        public bool IsAuthenticated
            => Peer?.State is ConnectionState.Transferring or ConnectionState.FullyJoined;
    }
}
