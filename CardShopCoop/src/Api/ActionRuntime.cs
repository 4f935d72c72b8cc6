/*
 * Routes co-op action calls to the binding stored in CoopApi.Binding. Submit throws unless that
 * binding exists and its action layer is active. The other calls quietly do nothing when no
 * binding is set, and the status checks then return false.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CardShopCoop.Api {
  internal static class ActionRuntime {
    public static bool IsAvailable => CoopApi.Binding != null && CoopApi.Binding.ActionActive;
    public static bool IsReconciling => CoopApi.Binding != null && CoopApi.Binding.IsReconciling;
    public static bool IsApplying => CoopApi.Binding != null && CoopApi.Binding.IsApplying;

    public static Guid Submit(ActionMessage message, Action apply = null, Action<ActionResponseMessage> undo = null) {
      if (message == null) {
        throw new ArgumentNullException(nameof(message));
      }
      var binding = RequireBinding();
      // Builds the type's full name plus the simple assembly name, with no version, for example
      // "Ns.BuyCard, MyMod".
      var fullName = message.GetType().FullName + ", " + message.GetType().Assembly.GetName().Name;
      // Uses the message's own OnApply and OnUndo when the caller passes no delegates.
      return binding.Submit(fullName, message, apply ?? message.OnApply, undo ?? message.OnUndo);
    }

    public static void Ack(Guid actionId) {
      CoopApi.Binding?.Ack(actionId);
    }

    public static void AckOrApply(Guid actionId, Action apply) {
      CoopApi.Binding?.AckOrApply(actionId, apply);
    }

    public static void Confirm(Guid actionId, Action apply) {
      CoopApi.Binding?.Confirm(actionId, apply);
    }

    public static void ApplyAuthoritative(Guid actionId, Action apply) {
      CoopApi.Binding?.ApplyAuthoritative(actionId, apply);
    }

    public static bool IsPending(Guid actionId) {
      return CoopApi.Binding != null && CoopApi.Binding.IsPending(actionId);
    }

    public static void Rollback(ICoopContext context, int connectionId, Guid actionId) {
      // The empty-id check runs before the context null check, so an empty id with a null context
      // returns without throwing.
      if (actionId == Guid.Empty) {
        return;
      }
      if (context == null) {
        throw new ArgumentNullException(nameof(context));
      }
      CoopApi.Binding?.Rollback(context, connectionId, actionId);
    }

    private static ICoopBinding RequireBinding() {
      var binding = CoopApi.Binding;
      // An existing binding is not enough here; its action layer must also be active.
      if (binding == null || !binding.ActionActive) {
        throw new InvalidOperationException("Co-op action runtime is not active.");
      }
      return binding;
    }
  }
}
