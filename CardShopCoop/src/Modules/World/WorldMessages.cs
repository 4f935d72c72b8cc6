using System;
using CardShopCoop.Api;
using CardShopCoop.Net;

namespace CardShopCoop.Modules.World
{
    /// <summary>
    /// Client -> host request to change the world. ActionId is the ledger's id for the prediction.
    /// </summary>
    public abstract class WorldIntentMessage : INetMessage
    {
        public Guid ActionId { get; set; }
    }

    /// <summary>
    /// Host -> client world state. ActionId names the intent it answers, or Guid.Empty.
    /// </summary>
    public abstract class WorldStateMessage : INetMessage
    {
        public Guid ActionId { get; set; }
    }

    internal interface IPlayerBoxAction
    {
        Guid ActionId { get; }
    }

    internal static class WorldClientBehaviour
    {
        /// <summary>
        /// Tags the intent with the ledger's id and sends it to the host.
        /// </summary>
        internal static void SendClientIntent(WorldIntentMessage intent, Guid actionId)
        {
            intent.ActionId = actionId;
            CoopApi.Context?.Send(intent);
        }
    }
}
