/*
 * A value-type identity for a datagram endpoint, built on a long token. Equality, the == and !=
 * operators and the hash code all compare the token and nothing else.
 */
using System;

namespace CardShopCoop.Net.Datagrams
{
    public readonly struct DatagramPeer : IEquatable<DatagramPeer>
    {
        public DatagramPeer(long token)
        {
            // Tokens of zero or less are refused, so every constructed peer is valid. Only
            // default(DatagramPeer), whose Token is 0, has IsValid false.
            if (token <= 0)
                throw new ArgumentOutOfRangeException(nameof(token));

            Token = token;
        }

        public long Token { get; }
        public bool IsValid => Token > 0;

        public bool Equals(DatagramPeer other) => Token == other.Token;
        public override bool Equals(object obj) => obj is DatagramPeer peer && Equals(peer);
        public override int GetHashCode() => Token.GetHashCode();
        public static bool operator ==(DatagramPeer left, DatagramPeer right) => left.Equals(right);
        public static bool operator !=(DatagramPeer left, DatagramPeer right) => !left.Equals(right);
    }
}
