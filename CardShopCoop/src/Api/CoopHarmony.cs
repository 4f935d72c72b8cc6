/*
 * An extension method that applies a Harmony prefix or postfix without throwing. It resolves the
 * target method with AccessTools, then patches it, and returns false instead of raising an
 * exception when an input is missing, the method can't be resolved or found, or patching fails.
 * Each failure goes to CoopLog.WarnOnce with a key built from the failure kind plus the full
 * method name, so resolve, missing and failed cases for the same target keep separate keys.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace CardShopCoop.Api
{
    public static class CoopHarmony
    {
        public static bool TryPatch(this Harmony harmony, Type target, string method,
            HarmonyMethod prefix = null, HarmonyMethod postfix = null, Type[] args = null)
        {
            if (harmony == null || target == null || string.IsNullOrEmpty(method))
                return false;
            MethodInfo original;
            try
            {
                // A null or empty args array resolves the method by name alone; otherwise args
                // selects a specific overload.
                original = args == null || args.Length == 0
                    ? AccessTools.Method(target, method)
                    : AccessTools.Method(target, method, args);
            }
            catch (Exception ex)
            {
                CoopLog.WarnOnce("patch:resolve:" + target.FullName + "." + method,
                    "coop api: could not resolve patch target " + target.FullName + "." + method + ": " + ex.Message);
                return false;
            }
            if (original == null)
            {
                CoopLog.WarnOnce("patch:missing:" + target.FullName + "." + method,
                    "coop api: patch target missing: " + target.FullName + "." + method);
                return false;
            }
            try
            {
                // Prefix and postfix may each be null, and whatever was given is passed on to
                // Patch unchanged.
                harmony.Patch(original, prefix: prefix, postfix: postfix);
                return true;
            }
            catch (Exception ex)
            {
                CoopLog.WarnOnce("patch:failed:" + target.FullName + "." + method,
                    "coop api: patch failed " + target.FullName + "." + method + ": " + ex.Message);
                return false;
            }
        }
    }
}
