/*
 * Declares a small mod the way other plug-ins would: network messages, shared information types,
 * actions, world messages and behaviours, each marked by attribute, plus static handlers also
 * marked by attribute. No handler here is called from this file. Most handlers record a line
 * through Game.See, and the tests compare those lines in order. The strings built here are the
 * format the session tests expect exactly.
 */
using System;
using CardShopCoop.Api;
using CardShopCoop.Attributes;
using CardShopCoop.Modules.Actions;
using CardShopCoop.Modules.World;
using CardShopCoop.Net;
using CardShopCoop.Runtime;
using HarmonyLib;

namespace CardShopCoop.Tests
{
    // A mod as other plug-ins write one: the test games register this assembly through CoopApi.Register.

    [NetworkMessage]
    public sealed class Note : INetMessage
    {
        /// <summary>
        /// OnNote records this text followed by " from " and the sender's name.
        /// </summary>
        public string Text;
    }

    [GlobalInformation]
    public sealed class Score
    {
        public int Points;
    }

    [GlobalInformation, HostOnlyInformation]
    public sealed class Rules
    {
        public int Max;
    }

    /// <summary>
    /// Tag carries no attribute; it is used as the extended information type in OnCustomerTag.
    /// </summary>
    public sealed class Tag
    {
        public string Label;
    }

    [NetworkMessage]
    public sealed class AddPoints : ActionMessage
    {
        public int Points;

        /// <summary>
        /// Both lines include Points, so a test can tell an applied action from an undone one.
        /// </summary>
        public override void OnApply() => Game.See("apply " + Points);
        public override void OnUndo(ActionResponseMessage response) => Game.See("undo " + Points);
    }

    [NetworkMessage]
    public sealed class Receipt : ActionResponseMessage
    {
        public string Note;
    }

    /// <summary>Admitted by the host through ActionHost.Admit.</summary>
    [NetworkMessage]
    public sealed class Restock : ActionMessage
    {
        /// <summary>
        /// OnRestock passes these three counts unchanged to ActionHost.Admit.
        /// </summary>
        public int Used, Capacity, Requested;

        public override void OnUndo(ActionResponseMessage response) => Game.See("undo restock");
    }

    /// <summary>Answered by its handler with an ActionOutcome that carries a Receipt.</summary>
    [NetworkMessage]
    public sealed class Sell : ActionMessage
    {
        public bool Refuse;

        /// <summary>
        /// Both casts rely on the response being a Receipt, which OnSell attaches to either of its
        /// outcomes.
        /// </summary>
        public override void OnUndo(ActionResponseMessage response) => Game.See("undo sale " + ((Receipt)response).Note);
        public override void OnMerge(ActionResponseMessage response) => Game.See("merge " + ((Receipt)response).Note);
    }

    [NetworkMessage]
    public sealed class PlaceIntent : WorldIntentMessage
    {
    }

    [NetworkMessage]
    public sealed class PlaceState : WorldStateMessage
    {
    }

    [PersistentBehaviour]
    public sealed class ModBehaviour : CoopBehaviour
    {
        /// <summary>
        /// Wraps TryPatch, passing only a postfix and returning its result.
        /// </summary>
        public bool Patch(Type target, string method, HarmonyMethod postfix) => TryPatch(target, method, postfix: postfix);
    }

    [ServerBehaviour]
    public sealed class ServerSide : CoopBehaviour
    {
    }

    [ClientBehaviour]
    public sealed class ClientSide : CoopBehaviour
    {
    }

    public sealed class SessionSide : CoopBehaviour
    {
        [OnFullyJoined]
        private void FullyJoined() => Game.See("fully joined " + (Context.InGame ? "in game" : ""));
    }

    public static class ModHandlers
    {
        [MessageHandler]
        private static void OnNote(Note note, CoopMessageContext context)
            => Game.See(note.Text + " from " + context.Peer.Name + (context.IsAuthenticated ? " auth" : "") + (context.InGame ? " in game" : ""));

        [GlobalInformationHandler]
        private static void OnScore(InformationChange<Score> change)
            => Game.See("score " + change.Previous?.Points + "->" + change.Current?.Points);

        [ExtendedInformationHandler]
        private static void OnCustomerTag(Customer customer, InformationChange<Tag> change)
            => Game.See("tag " + change.Previous?.Label + "->" + change.Current?.Label + (change.Removed ? " removed" : ""));

        [IntentValidator]
        private static IntentValidation Validate(AddPoints action, CoopMessageContext context)
            => action.Points < 0 ? IntentValidation.Deny("negative") : IntentValidation.Allow();

        [IntentRejected]
        private static void Rejected(AddPoints action) => Game.See("rejected " + action.Points);

        [MessageHandler]
        private static void OnRestock(Restock action, CoopMessageContext context)
            => ActionHost.Admit((CoopRuntimeContext)CoopApi.Context, ((CoopPeer)context.Peer).ConnectionId, context.ActionId,
                action.Used, action.Capacity, action.Requested);

        [MessageHandler]
        private static ActionOutcome OnSell(Sell action)
            => action.Refuse ? ActionOutcome.Reject("closed", new Receipt { Note = "closed" }) : ActionOutcome.Applied(new Receipt { Note = "paid" });

        [MessageHandler]
        private static void OnPlace(PlaceIntent intent, CoopMessageContext context)
            => Game.See("place " + intent.ActionId + " " + context.ActionId);

        [OnSessionStarted]
        private static void Started() => Game.See("started");

        [OnSessionStopped]
        private static void Stopped() => Game.See("stopped");

        [OnClientJoined]
        private static void Joined(ICoopPeer peer) => Game.See("joined " + peer.Name);

        /// <summary>
        /// Includes the peer's State at the time of the hook, which SessionTests expects to read
        /// Disconnected.
        /// </summary>
        [OnClientDisconnected]
        private static void Left(ICoopPeer peer) => Game.See("left " + peer.Name + " " + peer.State);
    }
}
