using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Networking;

namespace CardShopCoop.Api
{
    public interface ICoopContext
    {
        bool IsHost { get; }
        bool IsClient { get; }
        bool InSession { get; }
        bool InGame { get; }

        ICoopPeer Self { get; }
        ICoopPeer Host { get; }
        IReadOnlyList<ICoopPeer> Peers { get; }
        IReadOnlyList<PlayerRef> Players { get; }

        void Send(INetMessage message);
        void Broadcast(INetMessage message);
        void BroadcastExcept(ICoopPeer peer, INetMessage message);
    }

    public sealed class PlayerRef : IEquatable<PlayerRef>
    {
        internal PlayerRef(int id, string? name, bool isHost, bool isSelf)
        {
            Id = id;
            Name = name;
            IsHost = isHost;
            IsSelf = isSelf;
        }

        internal int Id { get; }
        public string? Name { get; }
        public bool IsHost { get; }
        public bool IsSelf { get; }

        public bool Equals(PlayerRef? other) => other is not null && Id == other.Id;
        public override bool Equals(object? obj) => Equals(obj as PlayerRef);
        public override int GetHashCode() => Id;
        public override string ToString() => Name ?? (IsHost ? "Host" : "Player");
    }

    public interface ICoopPeer
    {
        string? Name { get; }
        ConnectionState State { get; }
        bool IsHost { get; }
        bool IsSelf { get; }
        PlayerRef Player { get; }
        void Send(INetMessage message);
    }

    internal interface ICoopBinding
    {
        void Register(Assembly assembly);

        IDisposable RegisterNetworkingBackend(INetworkingBackend backend);

        ICoopContext Context { get; }

        object? GetExtendedInformation(Type informationType, object gameObject);
        void SetExtendedInformation(Type informationType, object gameObject, object information);
        bool RemoveExtendedInformation(Type informationType, object gameObject);

        object? GetGlobalInformation(Type informationType);
        void SetGlobalInformation(Type informationType, object information);
        bool RemoveGlobalInformation(Type informationType);
    }
}
