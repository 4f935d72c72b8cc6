/*
 * Backs the public API for the running plug-in. Register scans an assembly once for message and
 * global-information types, CoopBehaviour subclasses and methods that carry the marker attributes,
 * indexing the methods by marker and handled type so InvokeAll can call them later. Behaviours are
 * added as components on the host GameObject, or destroyed, as the session role changes. Extended
 * values are kept per object and global values per type, and each write calls the matching
 * handlers with an InformationChange. Actions go through ActionLedger using this binding's Book,
 * while _submitted tracks the client's own unanswered actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CardShopCoop.Api;
using CardShopCoop.Attributes;
using CardShopCoop.Modules.Actions;
using CardShopCoop.Net;
using CardShopCoop.Net.Networking;
using HarmonyLib;
using UnityEngine;

namespace CardShopCoop.Runtime
{
    /// <summary>
    /// The plug-in's ICoopBinding: what registered assemblies declare, the information stores, the
    /// backend selector and the action runtime.
    /// </summary>
    internal sealed class CoopBinding : ICoopBinding
    {
        /// <summary>
        /// A method that carries several of these markers is indexed once under each of them.
        /// </summary>
        private static readonly Type[] MethodMarkers =
        {
            typeof(MessageHandlerAttribute), typeof(GlobalInformationHandlerAttribute),
            typeof(ExtendedInformationHandlerAttribute), typeof(IntentValidatorAttribute),
            typeof(IntentRejectedAttribute), typeof(OnSessionStartedAttribute), typeof(OnSessionStoppedAttribute),
            typeof(OnClientJoinedAttribute), typeof(OnClientDisconnectedAttribute), typeof(OnFullyJoinedAttribute)
        };

        private readonly GameObject _host;
        private readonly CoopRuntimeContext _context;
        private readonly HashSet<Assembly> _assemblies = new HashSet<Assembly>();
        /// <summary>
        /// Keyed by full name, so a later type with the same name replaces the earlier one, and
        /// IsRegistered then fails for the replaced type.
        /// </summary>
        private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        /// <summary>
        /// Lifecycle hooks are stored under a null handled type.
        /// </summary>
        private readonly Dictionary<(Type Marker, Type Handled), List<MethodInfo>> _methods =
            new Dictionary<(Type Marker, Type Handled), List<MethodInfo>>();
        private readonly List<(Type Type, Harmony Harmony)> _behaviours = new List<(Type Type, Harmony Harmony)>();
        /// <summary>
        /// Holds at most one live component per behaviour type; Invoke looks instance methods up
        /// here by their declaring type.
        /// </summary>
        private readonly Dictionary<Type, CoopBehaviour> _live = new Dictionary<Type, CoopBehaviour>();
        /// <summary>
        /// Keys are weak and compared by reference: a stored value does not keep its object alive,
        /// and equal but distinct objects get separate stores.
        /// </summary>
        private readonly ConditionalWeakTable<object, Dictionary<Type, object>> _extended =
            new ConditionalWeakTable<object, Dictionary<Type, object>>();
        private readonly Dictionary<Type, object> _globals = new Dictionary<Type, object>();
        /// <summary>
        /// Client only: this side's actions that were sent but not yet answered. Deferred is the
        /// apply held back because the action was not predicted.
        /// </summary>
        private readonly Dictionary<Guid, (ActionMessage Message, Action Deferred)> _submitted =
            new Dictionary<Guid, (ActionMessage Message, Action Deferred)>();
        /// <summary>
        /// Set only while Settle rolls back a rejection, so the undo closure built in Submit can
        /// pass the response on.
        /// </summary>
        private ActionResponseMessage _rejection;

        internal CoopBinding(GameObject host)
        {
            _host = host;
            _context = new CoopRuntimeContext(this);
            Backends = new BackendSelector(_context);
        }

        /// <summary>
        /// ActionLedger reaches this Book through CoopApi.Binding, so only the installed binding's
        /// pending actions are used.
        /// </summary>
        internal readonly ActionLedger.Book Ledger = new ActionLedger.Book();

        internal BackendSelector Backends { get; }

        internal IReadOnlyDictionary<Type, object> Globals => _globals;

        public ICoopContext Context => _context;

        /// <summary>Runs one frame: the session's datagrams and the local player's state.</summary>
        internal void Tick() => _context.Tick();

        public IDisposable RegisterNetworkingBackend(INetworkingBackend backend) => Backends.Add(backend);

        public void Register(Assembly assembly)
        {
            // A repeated assembly returns here, so registering it twice indexes nothing twice.
            if (!_assemblies.Add(assembly)) return;
            var harmony = new Harmony(assembly.GetName().Name);
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsDefined(typeof(NetworkMessageAttribute), false) || type.IsDefined(typeof(GlobalInformationAttribute), false))
                    _types[type.FullName] = type;
                if (typeof(CoopBehaviour).IsAssignableFrom(type) && !type.IsAbstract)
                    _behaviours.Add((type, harmony));
                // DeclaredOnly: each method is indexed under the type that declares it, and not
                // again under its subclasses.
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static |
                                                       BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    foreach (var marker in MethodMarkers.Where(marker => method.IsDefined(marker, false)))
                    {
                        var key = (marker, HandledType(marker, method));
                        if (!_methods.TryGetValue(key, out var list)) _methods[key] = list = new List<MethodInfo>();
                        list.Add(method);
                    }
            }
            // Behaviours from a newly registered assembly become live at once when the current
            // state allows them.
            RefreshBehaviours();
        }

        /// <summary>
        /// The type a marked method handles: T of its InformationChange&lt;T&gt; parameter, else the
        /// type of its first parameter. Lifecycle hooks handle no type.
        /// </summary>
        private static Type HandledType(Type marker, MethodInfo method)
        {
            // Any marker in the same namespace as OnSessionStartedAttribute counts as a lifecycle
            // hook and handles no type.
            if (marker.Namespace == typeof(OnSessionStartedAttribute).Namespace) return null;
            var parameters = method.GetParameters();
            // Example: a method taking (Customer c, InformationChange<Foo> change) handles Foo,
            // wherever that parameter stands.
            foreach (var parameter in parameters)
                if (parameter.ParameterType.IsGenericType &&
                    parameter.ParameterType.GetGenericTypeDefinition() == typeof(InformationChange<>))
                    return parameter.ParameterType.GetGenericArguments()[0];
#pragma warning disable CS0618 // the obsolete constructor's type still names what the method handles
            // Otherwise the attribute's MessageType is used, then the type of the first parameter;
            // a method with neither handles null.
            return method.GetCustomAttribute<MessageHandlerAttribute>()?.MessageType ??
#pragma warning restore CS0618
                   (parameters.Length > 0 ? parameters[0].ParameterType : null);
        }

        internal Type FindType(string name) => name != null && _types.TryGetValue(name, out var type) ? type : null;

        internal bool IsRegistered(Type type) => FindType(type.FullName) == type;

        /// <summary>
        /// An unknown key gets a fresh empty list, so adding to the result never changes the index.
        /// </summary>
        internal List<MethodInfo> Methods(Type marker, Type handled)
            => _methods.TryGetValue((marker, handled), out var list) ? list : new List<MethodInfo>();

        /// <summary>
        /// Calls every method with that marker for that type, each with as many of args as it takes;
        /// gives their results. Instance methods run on their live behaviour only.
        /// </summary>
        internal List<object> InvokeAll(Type marker, Type handled, params object[] args)
            => Methods(marker, handled).Select(method => Invoke(method, args)).ToList();

        private object Invoke(MethodInfo method, object[] args)
        {
            CoopBehaviour target = null;
            // An instance method whose behaviour is not live is skipped and gives null, the same
            // as a method that returns null.
            if (!method.IsStatic && !_live.TryGetValue(method.DeclaringType, out target)) return null;
            try
            {
                // Extra arguments are dropped: given (gameObject, change), a handler with one
                // parameter receives only gameObject.
                return method.Invoke(target, args.Take(method.GetParameters().Length).ToArray());
            }
            catch (TargetInvocationException ex)
            {
                // An exception from inside the method is logged with its inner exception and gives
                // null, so the remaining handlers still run.
                CoopApi.Log?.LogError(method.DeclaringType + "." + method.Name + " failed: " + ex.InnerException);
                return null;
            }
        }

        internal void SessionStarted()
        {
            // Refreshing first lets the behaviours that become live for the new session receive
            // the started hook.
            RefreshBehaviours();
            InvokeAll(typeof(OnSessionStartedAttribute), null);
        }

        internal void SessionStopped()
        {
            // The hooks run before the pending actions are dropped and before behaviours are
            // refreshed, so behaviours that were live during the session still receive them.
            InvokeAll(typeof(OnSessionStoppedAttribute), null);
            _submitted.Clear();
            ActionLedger.Clear();
            RefreshBehaviours();
        }

        /// <summary>
        /// Creates the behaviours that are live on this side now and destroys the others:
        /// persistent ones always, server ones while hosting, client ones while joined, the rest
        /// while a session runs.
        /// </summary>
        private void RefreshBehaviours()
        {
            foreach (var (type, harmony) in _behaviours)
            {
                // Persistent wins over everything; a type with both the server and the client
                // attribute is treated as server-only.
                bool live = type.IsDefined(typeof(PersistentBehaviourAttribute), false) ||
                            (type.IsDefined(typeof(ServerBehaviourAttribute), false) ? _context.IsHost
                                : type.IsDefined(typeof(ClientBehaviourAttribute), false) ? _context.IsClient
                                : _context.InSession);
                if (live && !_live.ContainsKey(type))
                {
                    // The component is added to the host GameObject and given its assembly's
                    // Harmony and this context before it is recorded as live.
                    var behaviour = (CoopBehaviour)_host.AddComponent(type);
                    behaviour.SetHarmony(harmony);
                    behaviour.SetContext(_context);
                    _live[type] = behaviour;
                }
                else if (!live && _live.Remove(type, out var behaviour))
                {
                    UnityEngine.Object.Destroy(behaviour);
                }
            }
        }

        /// <summary>
        /// Builds InformationChange&lt;T&gt; through its non-public constructor; previous is null
        /// on a first set, and current is null on removal.
        /// </summary>
        private static object Change(Type informationType, object previous, object current)
            => Activator.CreateInstance(typeof(InformationChange<>).MakeGenericType(informationType),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { previous, current }, null);

        public object GetExtendedInformation(Type informationType, object gameObject)
            => _extended.TryGetValue(gameObject, out var values) && values.TryGetValue(informationType, out var value) ? value : null;

        public void SetExtendedInformation(Type informationType, object gameObject, object information)
        {
            // The per-object dictionary is created on the first write.
            var values = _extended.GetOrCreateValue(gameObject);
            values.TryGetValue(informationType, out var previous);
            values[informationType] = information;
            // Handlers run on every set, even when the new value is the same as the old one.
            ExtendedChanged(informationType, gameObject, previous, information);
        }

        public bool RemoveExtendedInformation(Type informationType, object gameObject)
        {
            // When nothing is stored, this gives false and calls no handler.
            if (!_extended.TryGetValue(gameObject, out var values) || !values.Remove(informationType, out var previous))
                return false;
            ExtendedChanged(informationType, gameObject, previous, null);
            return true;
        }

        private void ExtendedChanged(Type informationType, object gameObject, object previous, object current)
        {
            var change = Change(informationType, previous, current);
            // Only handlers whose first parameter type accepts this object are called; a handler
            // taking Customer is skipped for any object that is not a Customer.
            foreach (var method in Methods(typeof(ExtendedInformationHandlerAttribute), informationType))
                if (method.GetParameters()[0].ParameterType.IsInstanceOfType(gameObject))
                    Invoke(method, new[] { gameObject, change });
        }

        public object GetGlobalInformation(Type informationType)
            => _globals.TryGetValue(informationType, out var value) ? value : null;

        public void SetGlobalInformation(Type informationType, object information)
        {
            // Checked before anything changes, so a refused client write neither stores nor
            // publishes.
            RequireWriter(informationType);
            ApplyGlobal(informationType, information);
            _context.PublishGlobal(informationType, information);
        }

        public bool RemoveGlobalInformation(Type informationType)
        {
            RequireWriter(informationType);
            if (!_globals.ContainsKey(informationType)) return false;
            ApplyGlobal(informationType, null);
            _context.PublishGlobal(informationType, null);
            return true;
        }

        private void RequireWriter(Type informationType)
        {
            // The refusal applies only while _context.IsClient is true; otherwise the check
            // passes.
            if (_context.IsClient && informationType.IsDefined(typeof(HostOnlyInformationAttribute), false))
                throw new InvalidOperationException(informationType.FullName + " is [HostOnlyInformation]: only the host writes it.");
        }

        /// <summary>Stores (or, with null, removes) a global value and calls its handlers.</summary>
        internal void ApplyGlobal(Type informationType, object information)
        {
            _globals.TryGetValue(informationType, out var previous);
            if (information == null) _globals.Remove(informationType);
            else _globals[informationType] = information;
            InvokeAll(typeof(GlobalInformationHandlerAttribute), informationType, Change(informationType, previous, information));
        }

        public bool ActionActive => _context.InSession;
        public bool IsReconciling => ActionLedger.IsReconciling;
        public bool IsApplying => ActionLedger.IsApplying;

        /// <summary>
        /// The host applies the action and lets the clients apply it at once. A client applies it now
        /// where it can be undone, else when the host accepts it, and sends it to the host.
        /// </summary>
        public Guid Submit(string key, ActionMessage message, Action apply, Action<ActionResponseMessage> undo)
        {
            if (_context.IsHost)
            {
                // The host's action runs at once, gets its id and is broadcast with it; no undo is
                // kept.
                var applied = ActionLedger.Submit(key, id => { message.ActionId = id; _context.Broadcast(message); }, apply, null);
                // Acked at once, so a host action is no longer pending when Submit returns.
                ActionLedger.Ack(applied);
                return applied;
            }
            // Predicted when the message type overrides OnUndo or the caller passed its own undo.
            // Example: ActionRuntime.Submit(msg) with no undo gives an undo bound to msg, so a
            // type without its own OnUndo is not predicted, and its apply waits for the host.
            bool predicted = ActionMessageMetadata.OverridesOnUndo(message.GetType()) || undo.Target != message;
            return ActionLedger.Submit(key, id =>
                {
                    message.ActionId = id;
                    // The message is stored under its id before it is sent, so Settle can find it
                    // when the answer arrives.
                    _submitted[id] = (message, predicted ? null : apply);
                    _context.Send(message);
                },
                predicted ? apply : null, () => undo(_rejection), () => Rejected(message));
        }

        private void Rejected(ActionMessage message)
        {
            _submitted.Remove(message.ActionId);
            InvokeAll(typeof(IntentRejectedAttribute), message.GetType(), message);
        }

        /// <summary>
        /// Client side: the host answered an action, by passing it on or by a response. This
        /// side's own action is settled (applied now when it was not predicted); another player's
        /// is applied.
        /// </summary>
        internal void Settle(Guid actionId, ActionResponseMessage response, Action applyOther)
        {
            if (response != null && response.Rejected)
            {
                // _rejection is set only for the rollback and is cleared even if undo throws;
                // Rollback also runs the rejected callback, which drops the entry from _submitted.
                _rejection = response;
                try { ActionLedger.Rollback(actionId, true); }
                finally { _rejection = null; }
                return;
            }
            // Not this side's own action: another player's change is applied, unless the ledger
            // still holds the id as pending.
            if (!_submitted.Remove(actionId, out var own))
            {
                if (applyOther != null) ActionLedger.AckOrApply(actionId, applyOther);
                return;
            }
            // The held-back apply of an unpredicted action runs now through Confirm; a predicted
            // action is just forgotten.
            if (own.Deferred != null) ActionLedger.Confirm(actionId, own.Deferred);
            else ActionLedger.Ack(actionId);
            // OnMerge sees the response only when the host sent one, not when the host merely
            // passed the action on.
            if (response != null) own.Message.OnMerge(response);
        }

        public void Ack(Guid actionId) => ActionLedger.Ack(actionId);
        public void AckOrApply(Guid actionId, Action apply) => ActionLedger.AckOrApply(actionId, apply);
        public void Confirm(Guid actionId, Action apply) => ActionLedger.Confirm(actionId, apply);
        public void ApplyAuthoritative(Guid actionId, Action apply) => ActionLedger.ApplyAuthoritative(actionId, apply);
        public bool IsPending(Guid actionId) => ActionLedger.IsPending(actionId);

        /// <summary>
        /// Host side; the context must be a CoopRuntimeContext, because any other ICoopContext
        /// fails the cast.
        /// </summary>
        public void Rollback(ICoopContext context, int connectionId, Guid actionId)
            => ActionLedger.Reject((CoopRuntimeContext)context, connectionId, actionId);
    }
}
