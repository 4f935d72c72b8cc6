/*
 * A base MonoBehaviour for co-op components, holding a context and a Harmony instance that only
 * this assembly can assign through SetContext and SetHarmony. TryPatch passes this component's
 * Harmony to CoopHarmony, so it returns false until SetHarmony has run.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CardShopCoop.Api
{
    public abstract class CoopBehaviour : MonoBehaviour
    {
        public ICoopContext Context { get; private set; }
        public Harmony Harmony { get; private set; }

        protected bool TryPatch(Type target, string method, HarmonyMethod prefix = null,
                                HarmonyMethod postfix = null, Type[] args = null)
            => CoopHarmony.TryPatch(Harmony, target, method, prefix, postfix, args);

        internal void SetHarmony(Harmony harmony) => Harmony = harmony;
        internal void SetContext(ICoopContext context) => Context = context;
    }
}
