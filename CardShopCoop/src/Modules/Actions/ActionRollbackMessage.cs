using System;
using CardShopCoop.Api;
using CardShopCoop.Net;

namespace CardShopCoop.Modules.Actions
{
    // Host -> client roll-back notice for an action.
    [NetworkMessage]
    public sealed class ActionRollbackMessage : INetMessage
    {
        public Guid ActionId;
        /// <summary>
        /// Defaults to true, so a notice sent without setting it asks for an undo.
        /// </summary>
        public bool Undo = true;
    }
}
