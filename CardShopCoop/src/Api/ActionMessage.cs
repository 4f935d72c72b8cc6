/*
 * Defines the building blocks of a networked action: an ActionMessage with an ActionId,
 * overridable apply, undo and merge hooks, and a peer reference kept out of serialized data; a
 * response type; and ActionOutcome, which pairs an Applied or Reject disposition with an optional
 * response and reason. ActionMessageMetadata answers, for each concrete message type, whether
 * OnUndo was overridden, and caches that answer per type.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using CardShopCoop.Net;

namespace CardShopCoop.Api
{
    public abstract class ActionMessage : INetMessage
    {
        public Guid ActionId { get; set; }
        /// <summary>
        /// NonSerialized marks the peer reference as not part of the message data for serializers
        /// that honor the attribute.
        /// </summary>
        [NonSerialized]
        public ICoopPeer Peer;

        /// <summary>
        /// The hooks do nothing by default. ActionMessageMetadata checks whether OnUndo is
        /// overridden.
        /// </summary>
        public virtual void OnApply() { }
        public virtual void OnUndo(ActionResponseMessage response) { }
        public virtual void OnMerge(ActionResponseMessage response) { }
    }

    internal static class ActionMessageMetadata
    {
        private static readonly ConcurrentDictionary<Type, bool> UndoOverrides = new ConcurrentDictionary<Type, bool>();

        internal static bool OverridesOnUndo(Type type)
        {
            if (type == null) return false;
            // A null type returns false before the dictionary is touched, because a null key would
            // throw. The static lambda captures nothing, so no closure is created per call.
            return UndoOverrides.GetOrAdd(type, static candidate => Overrides(candidate, nameof(ActionMessage.OnUndo)));
        }

        private static bool Overrides(Type type, string method)
        {
            MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public);
            // GetMethod on a subclass reports the class that declares the method it finds. If that
            // is still ActionMessage, nothing in the chain overrode it. Example: a type deriving
            // straight from ActionMessage without its own OnUndo yields false.
            return info != null && info.DeclaringType != typeof(ActionMessage);
        }
    }

    /// <summary>
    /// Values come only from Applied, which leaves Reason null, or Reject, because the constructor
    /// is private.
    /// </summary>
    public readonly struct ActionOutcome
    {
        private ActionOutcome(ActionDisposition disposition, ActionResponseMessage response, string reason)
        {
            Disposition = disposition;
            Response = response;
            Reason = reason;
        }

        public ActionDisposition Disposition { get; }
        public ActionResponseMessage Response { get; }
        public string Reason { get; }

        public static ActionOutcome Applied(ActionResponseMessage response = null)
            => new ActionOutcome(ActionDisposition.Applied, response, null);

        public static ActionOutcome Reject(string reason = null, ActionResponseMessage response = null)
            => new ActionOutcome(ActionDisposition.Reject, response, reason);
    }

    public abstract class ActionResponseMessage : INetMessage
    {
        public Guid ActionId;
        public bool Rejected;
    }
}
