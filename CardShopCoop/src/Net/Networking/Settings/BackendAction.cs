/*
 * Holds one invocable action: an id, a display label, an optional description, the phase it
 * applies to (any by default), a repeatable flag and the delegate to run.
 */
#nullable enable annotations
using System;

namespace CardShopCoop.Net.Networking.Settings
{
    public sealed class BackendAction
    {
        public string Id { get; set; } = default!;
        public string Label { get; set; } = default!;
        public string? Description { get; set; }
        public ActionPhase Phase { get; set; } = ActionPhase.Any;
        public bool Repeatable { get; set; }
        public Action Invoke { get; set; } = default!;
    }
}
