using System;
using CardShopCoop.Net;
using CardShopCoop.Runtime;

namespace CardShopCoop.Modules.Actions
{
    // Host-side admission gate for client-predicted writes: admit only when the requested delta
    // fits the remaining capacity, otherwise reject so the client rolls its prediction back.
    internal static class ActionHost
    {
        // Admits when requested is positive, used is non-negative and used + requested stays within
        // capacity; any other request is rejected.
        public static bool Admit(CoopRuntimeContext context, int connectionId, Guid actionId,
            int used, int capacity, int requested)
        {
            // Example: used 3, capacity 5. Requested 2 is admitted (5 <= 5), requested 3 is
            // rejected. Zero or negative requests are always rejected.
            if (requested > 0 && used >= 0 && used + requested <= capacity)
                return true;

            // The rejection lets the client undo its prediction.
            Reject(context, connectionId, actionId);
            return false;
        }

        public static bool Resolve(CoopRuntimeContext context, int connectionId, Guid actionId,
            Func<bool> apply)
        {
            // A null apply counts as a refusal. Apply runs once, and a false result sends the
            // rejection.
            if (apply == null || !apply())
            {
                CoopPlugin.Log.LogWarning("action rejected -> conn " + connectionId + " id=" + actionId + " (host apply refused).");
                Reject(context, connectionId, actionId);
                return false;
            }
            return true;
        }

        public static void Reject(CoopRuntimeContext context, int connectionId, Guid actionId)
        {
            ActionLedger.Reject(context, connectionId, actionId);
        }
    }
}
