using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Datagrams;
using CardShopCoop.Net.Protocol;

namespace CardShopCoop.Net.Networking
{
    public enum ConnectMode { Host, Join }

    public interface IBackendConnectCallbacks
    {
        void BearerReady(ConnectionId attempt, IDatagramTransport bearer);
        void Connected(ConnectionId attempt);
        void Failed(ConnectionId attempt, string reason, bool retryable = false);
    }

    public interface INetworkingBackend
    {
        string Id { get; }
        string DisplayName { get; }
        Task<BackendAvailability> GetAvailabilityAsync();

        void Configure(FieldValues values);
        IReadOnlyList<BackendField> GetFields(ConnectMode mode);
        void Connect(ConnectionId attempt, ConnectMode mode, FieldValues values,
            IBackendConnectCallbacks callbacks);
        void Disconnect(ConnectionId attempt);

        IReadOnlyList<BackendAction> Actions { get; }
        event Action<INetworkingBackend, FieldValues>? JoinRequested;

        ConnectionInfo ConnectionInfo { get; }
        ulong LocalUserId { get; }
        string LocalUserName { get; }
    }

    public interface INetworkingBackendNotifications
    {
        event Action<INetworkingBackend>? StateChanged;
    }

    public interface INetworkingBackendDiagnostics
    {
        IReadOnlyList<BackendDiagnosticField> GetDiagnosticFields(ConnectMode mode);
    }
}
