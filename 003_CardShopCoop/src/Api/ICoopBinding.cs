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
        object GetExtendedInformation(Type informationType, object gameObject);
        void SetExtendedInformation(Type informationType, object gameObject, object information);
        bool RemoveExtendedInformation(Type informationType, object gameObject);
        object GetGlobalInformation(Type informationType);
        void SetGlobalInformation(Type informationType, object information);
        bool RemoveGlobalInformation(Type informationType);
    }
}
