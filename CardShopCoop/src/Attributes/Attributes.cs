/*
 * Marker attributes that carry no data: three for classes and five for methods. Every one sets
 * Inherited = false, so a subclass does not pick up a marker from its base class when attributes
 * are queried with inheritance. AllowMultiple keeps its default of false, so each can be applied
 * only once to a given target.
 */
using System;
using CardShopCoop.Net;
using CardShopCoop.Net.Connection;

namespace CardShopCoop.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ServerBehaviourAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ClientBehaviourAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PersistentBehaviourAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnClientJoinedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnClientDisconnectedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnFullyJoinedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnSessionStartedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnSessionStoppedAttribute : Attribute { }
}
