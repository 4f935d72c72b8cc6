/*
 * A string store keyed by FieldId whose indexer never returns null. Missing keys and null values
 * both read as an empty string, and a null written through the indexer is stored as an empty
 * string. The bool and int helpers parse the stored text on demand with fixed rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace CardShopCoop.Net.Networking
{
    public sealed class FieldValues : IEnumerable<KeyValuePair<FieldId, string>>
    {
        private readonly Dictionary<FieldId, string> _values = new Dictionary<FieldId, string>();

        public string this[FieldId id]
        {
            // Example: reading a key that was never set returns "", and so does reading one that
            // was assigned null.
            get => _values.TryGetValue(id, out var value) ? value ?? "" : "";
            set => _values[id] = value ?? "";
        }

        public int Count => _values.Count;

        /// <summary>
        /// Unlike the indexer, this reports whether the key exists, so it can tell an unset field
        /// from one set to empty.
        /// </summary>
        public bool TryGetValue(FieldId id, out string value) => _values.TryGetValue(id, out value);
        public bool Contains(FieldId id) => _values.ContainsKey(id);
        /// <summary>
        /// True only for "1" or for "true" in any letter case. A missing key, "0", "yes" or any
        /// other text gives false.
        /// </summary>
        public bool GetBool(FieldId id) => _values.TryGetValue(id, out var value) &&
            (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
        public void SetBool(FieldId id, bool value) => this[id] = value ? "1" : "0";

        /// <summary>
        /// Parsing uses the invariant culture and NumberStyles.Integer, so whitespace and a leading
        /// sign are allowed but thousands separators are not. Example: " -42 " gives -42, while
        /// "1,000", a missing key or a value that overflows int returns fallback.
        /// </summary>
        public int GetInt(FieldId id, int fallback = 0)
            => _values.TryGetValue(id, out var raw) &&
               int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed)
                   ? parsed
                   : fallback;

        public IEnumerator<KeyValuePair<FieldId, string>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();
    }
}
