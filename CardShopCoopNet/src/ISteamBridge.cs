/*
 * Declares the contract between the networking code and Steam: local identity lookups, datagram
 * transport creation, lobby hosting, joining and leaving, and settable callbacks for lobby,
 * connection and failure events. A constants class gives the lobby size bounds.
 */
using System;
using CardShopCoop.Net.Datagrams;

namespace CardShopCoop.Net
{
    public interface ISteamBridge
    {
        void Init();
        bool SteamAvailable();
        string LocalPersonaName { get; }
        ulong LocalSteamId { get; }
        string FriendNickname(ulong steamId);

        IDatagramTransport CreateDatagramTransport();

        /// <summary>
        /// SteamLobbyLimits below gives the intended range for maxPlayers, 2 to 250 with a default
        /// of 4, but this interface does not enforce it.
        /// </summary>
        void Host(bool isPublic, string lobbyName, bool hasPassword, int maxPlayers);
        long Join(ulong lobbyId);
        void Leave();
        void OpenInviteDialog();
        void OpenGameServers();

        /// <summary>
        /// Each callback is a settable delegate property, so assigning one replaces any earlier
        /// handler instead of adding to it.
        /// </summary>
        Action<string> OnError { get; set; }
        Action<ulong> OnLobbyLive { get; set; }
        Action<IDatagramTransport> OnConnectedToHost { get; set; }
        Action<ulong, long, IDatagramTransport, string> OnJoinFailed { get; set; }
        Action<IDatagramTransport, string> OnSessionFailed { get; set; }
        Action<ulong> OnInviteAccepted { get; set; }
    }

    public static class SteamLobbyLimits
    {
        public const int DefaultPlayers = 4;
        public const int MinPlayers = 2;
        public const int MaxPlayers = 250;
    }
}
