/*
 * The contract that CoopApi and ActionRuntime forward their calls to; CoopBinding implements it,
 * and CoopApi.Binding holds the installed one.
 */
using System;
using System.Reflection;
using CardShopCoop.Net.Networking;

namespace CardShopCoop.Api
{
    /// <summary>
    /// Information types are taken as System.Type and objects untyped, so one implementation covers
    /// every information type and game object.
    /// </summary>
    internal interface ICoopBinding
    {
        void Register(Assembly assembly);
        IDisposable RegisterNetworkingBackend(INetworkingBackend backend);
        ICoopContext Context { get; }
        /// <summary>
        /// The result is untyped; CoopApi casts it with as, so a value of another type reads as
        /// null.
        /// </summary>
        object GetExtendedInformation(Type informationType, object gameObject);
        void SetExtendedInformation(Type informationType, object gameObject, object information);
        bool RemoveExtendedInformation(Type informationType, object gameObject);
        object GetGlobalInformation(Type informationType);
        void SetGlobalInformation(Type informationType, object information);
        bool RemoveGlobalInformation(Type informationType);
        /// <summary>
        /// ActionRuntime.Submit throws unless this is true; CoopBinding ties it to whether a
        /// session runs.
        /// </summary>
        bool ActionActive { get; }
        bool IsReconciling { get; }
        bool IsApplying { get; }
        /// <summary>
        /// The key is the message type's full name plus its simple assembly name, as ActionRuntime
        /// builds it; the result is the action's ledger id.
        /// </summary>
        Guid Submit(string key, ActionMessage message, Action apply, Action<ActionResponseMessage> undo);
        void Ack(Guid actionId);
        void AckOrApply(Guid actionId, Action apply);
        void Confirm(Guid actionId, Action apply);
        void ApplyAuthoritative(Guid actionId, Action apply);
        bool IsPending(Guid actionId);
        void Rollback(ICoopContext context, int connectionId, Guid actionId);
    }
}
