using System;
using UnityEngine;

namespace CardShopCoop.Api
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class GlobalInformationHandlerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class HostOnlyInformationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class IntentValidatorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class IntentRejectedAttribute : Attribute
    {
    }

    public readonly struct InformationChange<T> where T : class
    {
        internal InformationChange(T previous, T current)
        {
            Previous = previous;
            Current = current;
        }

        public T Previous { get; }
        public T Current { get; }
        public bool Removed => Current is null;
        public bool IsFirstValue => Previous is null;
    }

    public readonly struct IntentValidation
    {
        private IntentValidation(bool allowed, string reason)
        {
            Allowed = allowed;
            Reason = reason;
        }

        public bool Allowed { get; }
        public string Reason { get; }

        public static IntentValidation Allow() => new IntentValidation(true, null);

        public static IntentValidation Deny(string reason) =>
            new IntentValidation(false, string.IsNullOrEmpty(reason) ? "rejected by host" : reason);
    }

    public static class Global<T> where T : class
    {
        public static T Value
        {
            get => CoopApi.GetGlobalInformation<T>();
            set
            {
                if (value is null)
                {
                    CoopApi.RemoveGlobalInformation<T>();
                }
                else
                {
                    CoopApi.SetGlobalInformation(value);
                }
            }
        }

        public static T Mutate(Func<T, T> update)
        {
            if (update is null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            T updated = update(Value);
            Value = updated;
            return updated;
        }
    }

    public static class InteractableObjectExtensions
    {
        public static T GetExtendedInformation<T>(this InteractableObject obj)
            where T : class => CoopApi.GetExtendedInformation<T>(obj);

        public static void SetExtendedInformation<T>(this InteractableObject obj, T information)
            where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            CoopApi.SetExtendedInformation(obj, information);
        }

        public static bool RemoveExtendedInformation<T>(this InteractableObject obj)
            where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            return CoopApi.RemoveExtendedInformation<T>(obj);
        }
    }

    public static class WorkerExtensions
    {
        public static T GetExtendedInformation<T>(this Worker worker)
            where T : class => CoopApi.GetExtendedInformation<T>(worker);

        public static void SetExtendedInformation<T>(this Worker worker, T information)
            where T : class
        {
            if (worker == null)
            {
                throw new ArgumentNullException(nameof(worker));
            }

            CoopApi.SetExtendedInformation(worker, information);
        }

        public static bool RemoveExtendedInformation<T>(this Worker worker)
            where T : class
        {
            if (worker == null)
            {
                throw new ArgumentNullException(nameof(worker));
            }

            return CoopApi.RemoveExtendedInformation<T>(worker);
        }
    }

    public interface IActionValue
    {
        Guid ActionId { get; }
        bool Rejected { get; }
    }

    public enum ActionDisposition : byte
    {
        Applied = 1,
        Reject = 2,
    }
}
