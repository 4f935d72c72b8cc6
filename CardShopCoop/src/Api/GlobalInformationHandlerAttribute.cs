/*
 * Declares a marker attribute with no data, for a single non-inherited use per method.
 */
using System;

namespace CardShopCoop.Api
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class GlobalInformationHandlerAttribute : Attribute
    {
    }
}
