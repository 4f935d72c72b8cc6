using System;
using BepInEx.Configuration;
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Persistence;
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
        /// False when there is no peer. Only the Joined and Ready states count.
        /// </summary>
        public bool IsAuthenticated
            => Peer?.State is ConnectionState.Joined or ConnectionState.Ready;
    }
}
