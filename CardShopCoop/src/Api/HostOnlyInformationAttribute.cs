/*
 * Declares a marker attribute with no data, for a single non-inherited use per class.
 */
using System;

namespace CardShopCoop.Api
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class HostOnlyInformationAttribute : Attribute
    {
    }
}
