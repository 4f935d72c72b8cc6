using System.Collections.Generic;

namespace CardShopCoop.Net.Networking.Settings
{
    /// <summary>
    /// The kind of value each field holds. FieldValues.Set takes only values of that kind.
    /// </summary>
    public static class Definition
    {
        public static readonly IReadOnlyDictionary<FieldId, FieldKind> Kinds = new Dictionary<FieldId, FieldKind>
        {
            [FieldId.IpAddress] = FieldKind.Text,
            [FieldId.Port] = FieldKind.Port,
            [FieldId.Password] = FieldKind.Password,
            [FieldId.Lobby] = FieldKind.Text,
            [FieldId.LobbyName] = FieldKind.Text,
            [FieldId.MaxPlayers] = FieldKind.Number,
            [FieldId.Public] = FieldKind.Toggle,
            [FieldId.AutoForward] = FieldKind.Toggle
        };
    }
}
