/*
 * Defines the network payloads for renaming the shop: the lock state and lock requests, both
 * tagged with a PredictionId, plus the draft text both as mirrored and as relayed.
 */
using UnityEngine;
using CardShopCoop.Api;
using CardShopCoop.Net;
using CardShopCoop.UI;

namespace CardShopCoop.Modules.Shop
{
    [NetworkMessage]
    public sealed class ShopRenameLockMessage : IPredictedMessage, INetMessage
    {
        public System.Guid PredictionId { get; set; }
        public string OwnerName;
        public bool Unnamed;
        /// <summary>
        /// Starts at -1 when not assigned, unlike ShopRenameDraftMessage.OwnerConn, which starts at
        /// 0.
        /// </summary>
        public int OwnerConn = -1;
    }

    [NetworkMessage]
    public sealed class ShopRenameLockRequestMessage : IPredictedMessage, INetMessage
    {
        public System.Guid PredictionId { get; set; }
        public byte Op; // ShopRenameLockOp
    }

    // Owner's in-progress name, mirrored to the other players.
    [NetworkMessage]
    public sealed class ShopRenameDraftMessage : INetMessage
    {
        public int OwnerConn;
        public string Text;
    }

    // Non-host -> host relay for ShopRenameDraftMessage.
    [NetworkMessage]
    public sealed class ShopRenameDraftIntentMessage : INetMessage
    {
        public string Text;
    }
}
