using CardShopCoop.Net.Protocol;
using UnityEngine;

namespace CardShopCoop.Net.Messages
{
    /// <summary>Joiner -> host: the first message, naming the joining player.</summary>
    [NetworkMessage]
    internal sealed class HelloMessage : INetMessage
    {
        public string Name;
    }

    /// <summary>Host -> joiner: the handshake is done; the transfer of the current values follows.</summary>
    [NetworkMessage]
    internal sealed class WelcomeMessage : INetMessage
    {
        public int PlayerId;
    }

    /// <summary>Host -> joiner: the transfer is done.</summary>
    [NetworkMessage]
    internal sealed class JoinedMessage : INetMessage
    {
    }

    /// <summary>Either side: this side leaves the session.</summary>
    [NetworkMessage]
    internal sealed class LeaveMessage : INetMessage
    {
    }

    /// <summary>Host -> clients: every player of the session, in the same order in both arrays.</summary>
    [NetworkMessage]
    internal sealed class RosterMessage : INetMessage
    {
        public int HostId;
        public int[] Ids;
        public string[] Names;
    }

    /// <summary>One global value under its type's registered name; a null Json removes it.</summary>
    [NetworkMessage]
    internal sealed class GlobalInformationMessage : INetMessage
    {
        public string Type;
        public string Json;
    }

    [NetworkMessage(Reliability = Reliability.Transient)]
    internal sealed class PlayerStateMessage : INetMessage
    {
        public int PlayerId;
        public Vector3 Position;
        public float Yaw;
        public Vector3 CameraPosition;
        public Quaternion CameraRotation;
        public float Speed;
        public bool Crouching;
        public byte Hold;
        public int[] HoldTypes;
        public CardData[] HoldCards;
        public bool IsFemale;
        public int ModelIndex;
    }
}
