/*
 * Contracts for a pluggable networking backend: identity and display name, an async availability
 * check, field lists and configuration per connect mode, attempt-scoped connect and disconnect,
 * actions, connection info and local user, plus separate optional interfaces for state-change
 * events and diagnostic fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CardShopCoop.Net.Datagrams;

namespace CardShopCoop.Net.Networking
{
    public interface INetworkingBackendNotifications
    {
        event Action<INetworkingBackend> StateChanged;
    }

    public interface INetworkingBackendDiagnostics
    {
        IReadOnlyList<BackendDiagnosticField> GetDiagnosticFields(ConnectMode mode);
    }

    public interface INetworkingBackend
    {
        string Id { get; }
        string DisplayName { get; }
        Task<BackendAvailability> GetAvailabilityAsync();
        void Configure(FieldValues values);
        IReadOnlyList<BackendField> GetFields(ConnectMode mode);
        /// <summary>
        /// The attempt id given here is the one Disconnect takes, and IBackendConnectCallbacks
        /// reports BearerReady, Connected or Failed against it.
        /// </summary>
        void Connect(ConnectionId attempt, ConnectMode mode, FieldValues values, IBackendConnectCallbacks callbacks);
        void Disconnect(ConnectionId attempt);
        IReadOnlyList<BackendAction> Actions { get; }
        ConnectionInfo ConnectionInfo { get; }
        ulong LocalUserId { get; }
        string LocalUserName { get; }
        event Action<INetworkingBackend, FieldValues> JoinRequested;
    }
}
