/*
 * Extension methods that read, set and remove per-type extra data on an InteractableObject through
 * CoopApi, keyed by the object and the type argument.
 */
using System;

namespace CardShopCoop.Api
{
    public static class InteractableObjectExtensions
    {
        /// <summary>
        /// Get passes obj straight through, while Set and Remove throw ArgumentNullException on a
        /// null obj before calling CoopApi.
        /// </summary>
        public static T GetExtendedInformation<T>(this InteractableObject obj)
            where T : class
        {
            return CoopApi.GetExtendedInformation<T>(obj);
        }

        public static void SetExtendedInformation<T>(this InteractableObject obj, T information)
            where T : class
        {
            if (obj == null) throw new ArgumentNullException("obj");
            CoopApi.SetExtendedInformation<T>(obj, information);
        }

        public static bool RemoveExtendedInformation<T>(this InteractableObject obj)
            where T : class
        {
            if (obj == null) throw new ArgumentNullException("obj");
            return CoopApi.RemoveExtendedInformation<T>(obj);
        }
    }
}
