/*
 * Models connection settings as field descriptors, read-only diagnostic label/value pairs and a
 * typed value store. FieldValues is the core: Set checks each incoming value against its field's
 * kind before storing it, which lets the String, Number and Flag readers cast directly and return
 * defaults for absent fields. Set also forces ports into range. ConnectionInfo wraps one
 * FieldValues and copies it on Clone.
 */
#nullable enable annotations
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CardShopCoop.Net.Networking.Settings
{
    public sealed class BackendField
    {
        public FieldId Id { get; set; } = default!;
        public string Label { get; set; } = default!;
        public string Description { get; set; } = "";
        public FieldKind Kind { get; set; } = FieldKind.Text;
        public int MaxLength { get; set; } = 64;
        public string Placeholder { get; set; } = "";
        public bool Required { get; set; }
        public bool ShowInInGameSettings { get; set; } = true;
    }

    public readonly struct BackendDiagnosticField
    {
        public string Label { get; }
        public string Value { get; }

        /// <summary>
        /// A null label or value becomes an empty string, so readers never see null.
        /// </summary>
        public BackendDiagnosticField(string label, string value)
        {
            Label = label ?? "";
            Value = value ?? "";
        }
    }

    public sealed class FieldValues
    {
        private readonly Dictionary<FieldId, object> _values;

        public FieldValues() : this(null) { }
        public FieldValues(IEnumerable<KeyValuePair<FieldId, object>> seed)
        {
            // ToDictionary copies the seed into a new dictionary and throws if the seed repeats a
            // key.
            _values = seed == null
                ? new Dictionary<FieldId, object>()
                : seed.ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        /// <summary>
        /// Copies the entries into a new dictionary, so setting or removing fields in the clone
        /// leaves this instance unchanged.
        /// </summary>
        public FieldValues Clone() => new FieldValues(_values);
        public bool Set(FieldId id, object value)
        {
            // Null clears the field, and the result tells whether it had been set. A value of the
            // wrong type returns false and leaves any earlier value in place.
            if (value == null) return _values.Remove(id);

            // Validate the incoming value against the field's declared kind: a value off the wire
            // may name any FieldId, so a stray value whose type disagrees with the
            // typed accessor below must never reach it (it would InvalidCastException there).
            switch (Definition.Kinds[id])
            {
                case FieldKind.Port:
                case FieldKind.Number:
                    if (!(value is int)) return false;
                    break;
                case FieldKind.Toggle:
                    if (!(value is bool)) return false;
                    break;
                default:
                    if (!(value is string)) return false;
                    break;
            }

            // Out-of-range ports fall back to the default. For example, 70000 or 0 both store
            // 28615, while 8080 is kept as given.
            if (id == FieldId.Port)
                value = (int)value > 0 && (int)value <= ushort.MaxValue
                    ? (int)value
                    : ConnectionInfo.DefaultPort;
            _values[id] = value;
            return true;
        }
        /// <summary>
        /// Absent fields read as an empty string, zero or false.
        /// </summary>
        public string String(FieldId id) => _values.TryGetValue(id, out var value) ? (string)value : "";
        public int Number(FieldId id) => _values.TryGetValue(id, out var value) ? (int)value : 0;
        public bool Flag(FieldId id) => _values.TryGetValue(id, out var value) && (bool)value;
        public IEnumerable<KeyValuePair<FieldId, object>> Entries => _values;
    }

    public sealed class ConnectionInfo
    {
        public const int DefaultPort = 28615;

        public FieldValues Values { get; }

        public ConnectionInfo(FieldValues? values = null)
        {
            // With no values given, the connection starts from an empty store.
            Values = values ?? new FieldValues();
        }

        /// <summary>
        /// The copy gets its own FieldValues, so edits to it do not reach this instance's values.
        /// </summary>
        public ConnectionInfo Clone() => new ConnectionInfo(Values.Clone());

        // Loopback is exactly the IPv4 and IPv6 loopback addresses.
        public static bool IsLoopbackHost(string host) =>
            IPAddress.TryParse(host?.Trim(), out var address) && IPAddress.IsLoopback(address);
    }
}
