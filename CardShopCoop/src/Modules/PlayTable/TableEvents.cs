/*
 * Declares two play-table intents, each carrying a match id and the table it concerns. Both
 * override OnApply and OnUndo with empty bodies, so applying them locally changes no state here.
 */
using CardShopCoop.Api;
using CardShopCoop.Modules.Actions;
using CardShopCoop.Modules.World;
using CardShopCoop.Net;
using Newtonsoft.Json.Linq;

namespace CardShopCoop.Modules.PlayTable
{
    [NetworkMessage]
    public sealed class MarkTableMatchStartedIntent : ActionMessage
    {
        public string MatchId;
        public InteractablePlayTable Table;

        public override void OnApply()
        {
        }

        /// <summary>
        /// A rejected response finds nothing on this client to roll back.
        /// </summary>
        public override void OnUndo(ActionResponseMessage response)
        {
        }
    }

    [NetworkMessage]
    public sealed class CancelTableMatchIntent : ActionMessage
    {
        public string MatchId;
        public InteractablePlayTable Table;

        public override void OnApply()
        {
        }

        public override void OnUndo(ActionResponseMessage response)
        {
        }
    }
}
