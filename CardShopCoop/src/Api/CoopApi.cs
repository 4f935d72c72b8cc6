/*
 * A static entry point that plugins use to reach the co-op framework. Every call forwards to an
 * ICoopBinding installed from inside this assembly, so nothing works until that binding is set.
 * Register and RegisterNetworkingBackend reject null arguments and throw InvalidOperationException
 * with guidance when the binding is missing. The extended and global information helpers store
 * data per object or per type through the binding. Their getters quietly return null when there is
 * no binding or no object, while setters and removers demand a binding through RequireBinding.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using BepInEx.Logging;
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Networking;

namespace CardShopCoop.Api
{
    public static class CoopApi
    {
        /// <summary>
        /// Only this assembly sets this. While it is null, IsAvailable is false, Context is null
        /// and the registering calls throw.
        /// </summary>
        internal static ICoopBinding Binding { get; set; }

        /// <summary>True once CardShopCoopCommunity registered its binding.</summary>
        public static bool IsAvailable => Binding != null;

        /// <summary>This API assembly's version; useful for diagnostics.</summary>
        public static string ApiVersion => typeof(CoopApi).Assembly.GetName().Version?.ToString();

        /// <summary>
        /// Null-conditional access makes Context null, rather than throwing, before a binding
        /// exists.
        /// </summary>
        public static ICoopContext Context => Binding?.Context;

        /// <summary>
        /// Only this assembly can set this, and it stays null until it is assigned.
        /// </summary>
        public static ManualLogSource Log { get; internal set; }

        /// <summary>
        /// Hand `assembly` to the installed binding for registration. Call it
        /// from your plugin's Awake after CardShopCoopCommunity is loaded.
        /// </summary>
        public static void Register(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            // Binding is read once into a local, so the null check and the call use the same
            // instance even if Binding is replaced between them.
            var binding = Binding ?? throw new InvalidOperationException(
                "CardShopCoopCommunity has not installed its API binding yet; call CoopApi.Register" +
                " from your plugin's Awake after CardShopCoopCommunity is loaded" +
                " (declare a BepInDependency on dev.selrivan.cardshopcoop, or guard with CoopApi.IsAvailable).");
            binding.Register(assembly);
        }

        /// <summary>
        /// Offer a transport backend for the host's selector. Register from
        /// Awake (after declaring a dependency on CardShopCoopCommunity).
        /// </summary>
        public static IDisposable RegisterNetworkingBackend(INetworkingBackend backend)
        {
            if (backend == null) throw new ArgumentNullException(nameof(backend));
            var binding = Binding ?? throw new InvalidOperationException(
                "CardShopCoopCommunity has not installed its API binding yet; call CoopApi.RegisterNetworkingBackend" +
                " from your plugin's Awake after CardShopCoopCommunity is loaded" +
                " (declare a BepInDependency on dev.selrivan.cardshopcoop, or guard with CoopApi.IsAvailable).");
            // Hands back whatever IDisposable the binding returns, so what disposing it does is up
            // to the binding.
            return binding.RegisterNetworkingBackend(backend);
        }

        internal static TInfo GetExtendedInformation<TInfo>(object gameObject) where TInfo : class
        {
            var binding = Binding;
            // Lookup is keyed by typeof(TInfo) and the object. The as cast turns a stored value of
            // another type into null instead of throwing. Example: with no binding installed this
            // returns null, while SetExtendedInformation throws InvalidOperationException.
            return binding == null || gameObject == null ? null : binding.GetExtendedInformation(typeof(TInfo), gameObject) as TInfo;
        }

        internal static void SetExtendedInformation<TInfo>(object gameObject, TInfo information) where TInfo : class
        {
            if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
            if (information == null) throw new ArgumentNullException(nameof(information));
            // Unlike the getter, storing needs a binding, so RequireBinding throws if none is
            // installed.
            RequireBinding().SetExtendedInformation(typeof(TInfo), gameObject, information);
        }

        internal static bool RemoveExtendedInformation<TInfo>(object gameObject) where TInfo : class
        {
            if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
            return RequireBinding().RemoveExtendedInformation(typeof(TInfo), gameObject);
        }

        internal static TInfo GetGlobalInformation<TInfo>() where TInfo : class
            => Binding?.GetGlobalInformation(typeof(TInfo)) as TInfo;

        internal static void SetGlobalInformation<TInfo>(TInfo information) where TInfo : class
        {
            if (information == null) throw new ArgumentNullException(nameof(information));
            RequireBinding().SetGlobalInformation(typeof(TInfo), information);
        }

        internal static bool RemoveGlobalInformation<TInfo>() where TInfo : class
            => RequireBinding().RemoveGlobalInformation(typeof(TInfo));

        /// <summary>
        /// The shared guard for the setters and removers. It snapshots Binding into a local so that
        /// the instance returned is the one that was checked.
        /// </summary>
        private static ICoopBinding RequireBinding()
        {
            var binding = Binding;
            if (binding == null) throw new InvalidOperationException(
                "CardShopCoopCommunity has not installed its API binding yet; call this after the plugin has initialized" +
                " (declare a BepInDependency on dev.selrivan.cardshopcoop, or guard with CoopApi.IsAvailable).");
            return binding;
        }
    }
}
