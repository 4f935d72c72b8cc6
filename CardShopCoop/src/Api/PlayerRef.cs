/*
 * Session-scoped player handle whose identity is the internal id plus session generation, while
 * name and role flags can change in place. Its live state is looked up through the current CoopApi
 * context.
 */
using System;

namespace CardShopCoop.Api
{
    /// <summary>
    /// Player handle for the current session.
    /// Equality is the internal player id and session generation.
    /// </summary>
    public sealed class PlayerRef : IEquatable<PlayerRef>
    {
        internal PlayerRef(int id, int sessionGeneration, string name, bool isHost, bool isSelf)
        {
            Id = id;
            SessionGeneration = sessionGeneration;
            Name = name;
            IsHost = isHost;
            IsSelf = isSelf;
        }

        internal int Id { get; }

        internal int SessionGeneration { get; }

        public string Name { get; private set; }

        public bool IsHost { get; private set; }

        public bool IsSelf { get; private set; }

        /// <summary>
        /// Null when no CoopApi context is set, because of the null-conditional call.
        /// </summary>
        public PlayerState State { get { return CoopApi.Context?.GetPlayerState(this); } }

        internal void Update(string name, bool isHost, bool isSelf, bool trustedName)
        {
            // A trusted name always overwrites, an untrusted one only fills an empty name, and a
            // null or empty name never clears the current one.
            if (!string.IsNullOrEmpty(name) && (trustedName || string.IsNullOrEmpty(Name))) Name = name;
            IsHost = isHost;
            IsSelf = isSelf;
        }

        public bool Equals(PlayerRef other)
        {
            return other != null && Id == other.Id && SessionGeneration == other.SessionGeneration;
        }

        public override bool Equals(object obj) { return Equals(obj as PlayerRef); }

        /// <summary>
        /// Multiplication binds before XOR, so Id 2 with generation 1 gives 794 ^ 1 = 795; it uses
        /// the same two fields as Equals, and the mutable name and flags stay out of both.
        /// </summary>
        public override int GetHashCode() { return Id * 397 ^ SessionGeneration; }

        /// <summary>
        /// object.Equals handles null on either side before calling the typed Equals, so two nulls
        /// compare equal.
        /// </summary>
        public static bool operator ==(PlayerRef left, PlayerRef right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(PlayerRef left, PlayerRef right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// Falls back to "Host" or "Player" only when Name is null; an empty name is returned as
        /// is.
        /// </summary>
        public override string ToString() { return Name ?? (IsHost ? "Host" : "Player"); }
    }
}
