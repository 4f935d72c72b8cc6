/*
 * Extension methods that read, set and remove per-type extra data on a Worker through CoopApi; Set
 * and Remove throw ArgumentNullException on a null worker, while Get passes it straight through.
 */
using System;

namespace CardShopCoop.Api
{
    public static class WorkerExtensions
    {
        public static T GetExtendedInformation<T>(this Worker worker)
            where T : class
        {
            return CoopApi.GetExtendedInformation<T>(worker);
        }

        public static void SetExtendedInformation<T>(this Worker worker, T information)
            where T : class
        {
            if (worker == null) throw new ArgumentNullException("worker");
            CoopApi.SetExtendedInformation<T>(worker, information);
        }

        public static bool RemoveExtendedInformation<T>(this Worker worker)
            where T : class
        {
            if (worker == null) throw new ArgumentNullException("worker");
            return CoopApi.RemoveExtendedInformation<T>(worker);
        }
    }
}
