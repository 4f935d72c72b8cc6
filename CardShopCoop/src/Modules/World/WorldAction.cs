/*
 * Routes world actions through ActionLedger. Submit registers a predicted action under a key and
 * gives the ledger a sender that forwards the intent through WorldClientBehaviour. The Ack,
 * AckOrApply, Confirm and ApplyAuthoritative helpers pass an incoming message's action id back to
 * that ledger. The shelf and player-box request bases carry the payloads those helpers read.
 */
using System;
using CardShopCoop.Modules.Actions;
using UnityEngine;

namespace CardShopCoop.Modules.World
{
    internal static class WorldAction
    {
        internal const string CardsScope = "world.cards";
        internal const string BoxesScope = "world.boxes";
        internal const string ShelvesScope = "world.shelves";
        internal const string WarehouseScope = "world.warehouse";
        internal const string ContainersScope = "world.containers";
        internal const string WorkbenchScope = "world.workbench";
        internal const string BoxStateScope = "world.boxstate";
        internal const string CardDisplayScope = "world.carddisplay";

        /// <summary>
        /// The intent goes out only when the ledger invokes this lambda with an id. The Guid
        /// returned is whatever ActionLedger.Submit returns.
        /// </summary>
        internal static Guid Submit(string key, WorldIntentMessage intent, Action apply, Action undo)
        {
            return ActionLedger.Submit(key,
                id => WorldClientBehaviour.SendClientIntent(intent, id), apply, undo);
        }

        /// <summary>
        /// Same as above, but the ledger also gets a rejected callback alongside undo.
        /// </summary>
        internal static Guid Submit(string key, WorldIntentMessage intent, Action apply, Action undo, Action rejected)
        {
            return ActionLedger.Submit(key,
                id => WorldClientBehaviour.SendClientIntent(intent, id), apply, undo, rejected);
        }

        /// <summary>
        /// A null message is passed on as Guid.Empty instead of being dereferenced here.
        /// </summary>
        internal static void Ack(WorldStateMessage message)
        {
            ActionLedger.Ack(message != null ? message.ActionId : Guid.Empty);
        }

        internal static void AckOrApply(WorldStateMessage message, Action apply)
        {
            ActionLedger.AckOrApply(message != null ? message.ActionId : Guid.Empty, apply);
        }

        /// <summary>
        /// These overloads differ only in which message type supplies ActionId, so all three shapes
        /// reach the same ledger call.
        /// </summary>
        internal static void AckOrApply(IPlayerBoxAction message, Action apply)
        {
            ActionLedger.AckOrApply(message != null ? message.ActionId : Guid.Empty, apply);
        }

        internal static void AckOrApply(IShelfMutation message, Action apply)
        {
            ActionLedger.AckOrApply(message != null ? message.ActionId : Guid.Empty, apply);
        }

        internal static void Confirm(WorldStateMessage message, Action apply)
        {
            ActionLedger.Confirm(message != null ? message.ActionId : Guid.Empty, apply);
        }

        internal static void ApplyAuthoritative(WorldStateMessage message, Action apply)
        {
            ActionLedger.ApplyAuthoritative(message != null ? message.ActionId : Guid.Empty, apply);
        }
    }

    /// <summary>
    /// The IShelfMutation members are implemented explicitly, so they are reachable only through
    /// that interface. Each one reads or writes the public field of the same name, so both views
    /// stay in step.
    /// </summary>
    public abstract class ShelfInteractionRequestMessage : WorldIntentMessage, IShelfMutation
    {
        public InteractableObject Shelf;
        public int Compartment;
        public EItemType ItemType;
        public int ItemCount;

        /// <summary>
        /// ActionId is read-only through the interface and comes from the inherited member.
        /// </summary>
        Guid IShelfMutation.ActionId => ActionId;

        InteractableObject IShelfMutation.Shelf
        {
            get { return Shelf; }
            set { Shelf = value; }
        }

        int IShelfMutation.Compartment
        {
            get { return Compartment; }
            set { Compartment = value; }
        }

        EItemType IShelfMutation.ItemType
        {
            get { return ItemType; }
            set { ItemType = value; }
        }

        int IShelfMutation.ItemCount
        {
            get { return ItemCount; }
            set { ItemCount = value; }
        }
    }

    /// <summary>
    /// This class adds only Box, and AckOrApply reads its ActionId through IPlayerBoxAction.
    /// </summary>
    public abstract class PlayerBoxInteractionRequestMessage : WorldIntentMessage, IPlayerBoxAction
    {
        public InteractablePackagingBox Box;
    }
}
