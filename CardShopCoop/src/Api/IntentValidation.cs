/*
 * Pairs a method-only marker attribute with an immutable allow-or-deny result. The private
 * constructor leaves Allow and Deny as the only public ways to build a result.
 */
using System;

namespace CardShopCoop.Api
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class IntentValidatorAttribute : Attribute
    {
    }

    /// <summary>
    /// Immutable result. Always construct through the static methods.
    /// </summary>
    public readonly struct IntentValidation
    {
        private IntentValidation(bool allowed, string reason)
        {
            Allowed = allowed;
            Reason = reason;
        }

        public bool Allowed { get; }

        public string Reason { get; }

        public static IntentValidation Allow() { return new IntentValidation(true, null); }

        public static IntentValidation Deny(string reason)
        {
            // A null or empty reason becomes "rejected by host", so a denial always carries text
            // while Allow leaves Reason null.
            return new IntentValidation(false, string.IsNullOrEmpty(reason) ? "rejected by host" : reason);
        }
    }
}
