/*
 * Mostly read-only descriptions that a networking backend hands out: input fields, diagnostic
 * key/value pairs, actions with a callback, an availability answer, and a snapshot of the current
 * connection. The constructors replace some nulls with empty strings or fallback labels, as noted
 * at each one. BackendField.Sensitive is the only member that can change after construction.
 */
using System;
using CardShopCoop.Net.Connection;

namespace CardShopCoop.Net.Networking
{
    public sealed class BackendField
    {
        public BackendField(FieldId id, string label, FieldKind kind, string value = "", bool required = false, string tooltip = null)
        {
            Id = id;
            // A null label falls back to the id's ToString text and a null value to an empty
            // string. Tooltip stays null when it isn't given.
            Label = label ?? id.ToString();
            Kind = kind;
            Value = value ?? "";
            Required = required;
            Tooltip = tooltip;
        }

        public FieldId Id { get; }
        public string Label { get; }
        public FieldKind Kind { get; }
        public string Value { get; }
        public bool Required { get; }
        public string Tooltip { get; }
        /// <summary>
        /// This has a setter, unlike the other members, so it is set after construction, for
        /// example with an object initializer.
        /// </summary>
        public bool Sensitive { get; set; }
    }

    public sealed class BackendDiagnosticField
    {
        public BackendDiagnosticField(string key, string value, bool sensitive = false)
        {
            // A null key or value becomes an empty string; Sensitive is false unless it is passed
            // in.
            Key = key ?? "";
            Value = value ?? "";
            Sensitive = sensitive;
        }

        public string Key { get; }
        public string Value { get; }
        public bool Sensitive { get; }
    }

    public sealed class BackendAction
    {
        public BackendAction(
            string id,
            string label,
            Action invoke,
            bool enabled = true,
            string tooltip = null,
            FieldId? field = null,
            string icon = null,
            ConnectMode? mode = null,
            ActionPhase phase = ActionPhase.Any)
        {
            Id = id;
            // Only Label gets a fallback, and it is the id. If both id and label are null, both
            // stay null, and Invoke is stored as given, even if it is null.
            Label = label ?? id;
            Invoke = invoke;
            Enabled = enabled;
            Tooltip = tooltip;
            Field = field;
            Icon = icon;
            Mode = mode;
            Phase = phase;
        }

        public string Id { get; }
        public string Label { get; }
        public Action Invoke { get; }
        public bool Enabled { get; }
        public ConnectMode? Mode { get; }
        public ActionPhase Phase { get; }
        public string Tooltip { get; }
        public FieldId? Field { get; }
        public string Icon { get; }
    }

    public readonly struct BackendAvailability
    {
        public BackendAvailability(bool available, string reason = null)
        {
            Available = available;
            Reason = reason;
        }

        public bool Available { get; }
        public string Reason { get; }

        /// <summary>
        /// Yes builds a new value on each read. default(BackendAvailability) reads as unavailable
        /// with a null reason, the same as No(null).
        /// </summary>
        public static BackendAvailability Yes => new BackendAvailability(true);
        public static BackendAvailability No(string reason) => new BackendAvailability(false, reason);
    }

    public readonly struct ConnectionInfo
    {
        /// <summary>
        /// default(ConnectionInfo) is inactive, not host and not busy, with null summary, warning
        /// and password.
        /// </summary>
        public ConnectionInfo(bool active, bool isHost, string summary, ForwardState forwardState = ForwardState.None, string warning = null, string password = null, bool busy = false)
        {
            Active = active;
            IsHost = isHost;
            Summary = summary;
            ForwardState = forwardState;
            Warning = warning;
            Password = password;
            Busy = busy;
        }

        public bool Active { get; }
        public bool IsHost { get; }
        public string Summary { get; }
        public string Warning { get; }
        public ForwardState ForwardState { get; }
        public string Password { get; }
        public bool Busy { get; }
    }
}
