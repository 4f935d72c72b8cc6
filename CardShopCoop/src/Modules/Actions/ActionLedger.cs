using System;
using System.Collections.Generic;
using CardShopCoop.Api;
using CardShopCoop.Runtime;

namespace CardShopCoop.Modules.Actions
{
    /// <summary>
    /// Pending predicted actions of this side. Each binding keeps its own book; the calls below work
    /// on the installed binding's.
    /// </summary>
    internal static class ActionLedger
    {
        internal sealed class Book
        {
            internal readonly Dictionary<Guid, (string Key, Action Undo, Action Rejected)> Pending =
                new Dictionary<Guid, (string Key, Action Undo, Action Rejected)>();
            internal int Applying;
            internal int Reconciling;
        }

        private static readonly Book Unbound = new Book();

        private static Book Current => (CoopApi.Binding as CoopBinding)?.Ledger ?? Unbound;

        /// <summary>True while the ledger runs an apply or an undo.</summary>
        internal static bool IsApplying => Current.Applying > 0;

        /// <summary>True while the ledger runs ApplyAuthoritative or a rollback.</summary>
        internal static bool IsReconciling => Current.Reconciling > 0;

        /// <summary>
        /// Runs apply, keeps the action pending under a new id and hands that id to send.
        /// </summary>
        internal static Guid Submit(string key, Action<Guid> send, Action apply, Action undo, Action rejected = null)
        {
            var book = Current;
            var id = Guid.NewGuid();
            Run(book, apply);
            book.Pending[id] = (key, undo, rejected);
            send?.Invoke(id);
            return id;
        }

        internal static bool IsPending(Guid actionId) => Current.Pending.ContainsKey(actionId);

        internal static void Ack(Guid actionId) => Current.Pending.Remove(actionId);

        /// <summary>Forgets the id when it is pending here, else applies another player's change.</summary>
        internal static void AckOrApply(Guid actionId, Action apply)
        {
            var book = Current;
            if (!book.Pending.Remove(actionId)) Run(book, apply);
        }

        internal static void Confirm(Guid actionId, Action apply)
        {
            var book = Current;
            book.Pending.Remove(actionId);
            Run(book, apply);
        }

        /// <summary>The host's values win: the id is forgotten and apply runs.</summary>
        internal static void ApplyAuthoritative(Guid actionId, Action apply)
        {
            var book = Current;
            book.Pending.Remove(actionId);
            book.Reconciling++;
            try { Run(book, apply); }
            finally { book.Reconciling--; }
        }

        /// <summary>
        /// Forgets a pending id, runs its undo when undo is true, then its rejected callback.
        /// </summary>
        internal static bool Rollback(Guid actionId, bool undo)
        {
            var book = Current;
            if (!book.Pending.Remove(actionId, out var entry)) return false;
            book.Reconciling++;
            try
            {
                if (undo) Run(book, entry.Undo);
                entry.Rejected?.Invoke();
            }
            finally { book.Reconciling--; }
            return true;
        }

        /// <summary>Host side: tells that connection to roll the action back.</summary>
        internal static void Reject(CoopRuntimeContext context, int connectionId, Guid actionId)
            => context.Reject(connectionId, actionId);

        internal static void Clear() => Current.Pending.Clear();

        private static void Run(Book book, Action action)
        {
            if (action == null) return;
            book.Applying++;
            try { action(); }
            finally { book.Applying--; }
        }
    }
}
