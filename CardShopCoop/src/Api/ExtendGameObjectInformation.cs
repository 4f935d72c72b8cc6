/*
 * Declares two marker attributes and an empty generic base class. None of them has members or
 * logic here, so any meaning comes from code that reflects over them.
 */
using System;

namespace CardShopCoop.Api
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class GlobalInformationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class ExtendedInformationHandlerAttribute : Attribute { }

    public abstract class ExtendGameObjectInformation<T> where T : class { }
}
