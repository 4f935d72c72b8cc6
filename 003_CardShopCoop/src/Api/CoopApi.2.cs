using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace CardShopCoop.Api {
  /// <summary>
  /// Thin front over CoopApi.Binding. Only Submit requires an active runtime; the other calls do
  /// nothing while no binding exists.
  /// </summary>
  internal static class ActionRuntime {
    public static bool IsAvailable => CoopApi.Binding != null && CoopApi.Binding.ActionActive;
    public static bool IsReconciling => CoopApi.Binding != null && CoopApi.Binding.IsReconciling;
    public static bool IsApplying => CoopApi.Binding != null && CoopApi.Binding.IsApplying;

    public static Guid Submit(ActionMessage message, Action apply = null, Action<ActionResponseMessage> undo = null) {
      if (message == null) {
        throw new ArgumentNullException(nameof(message));
      }
      var binding = RequireBinding();
      // Type full name plus simple assembly name, with no version or key, e.g. "MyMod.BuyCard,
      // MyMod".
      var fullName = message.GetType().FullName + ", " + message.GetType().Assembly.GetName().Name;
      // A passed apply or undo replaces the message's own OnApply or OnUndo; null keeps them.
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
      // An empty id returns before the context check, so a null context is then allowed.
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
      // A binding that exists but is not active fails the same as none.
      if (binding == null || !binding.ActionActive) {
        throw new InvalidOperationException("Co-op action runtime is not active.");
      }
      return binding;
    }
  }
}

namespace CardShopCoop.Api {
  /// <summary>
  /// Get leaves null handling to CoopApi; Set and Remove reject a null customer or worker first.
  /// </summary>
  public static class NpcInformationExtensions {
    public static T GetExtendedInformation<T>(this Customer customer) where T : class {
      return CoopApi.GetExtendedInformation<T>(customer);
    }

    public static void SetExtendedInformation<T>(this Customer customer, T information) where T : class {
      if (customer == null) {
        throw new ArgumentNullException(nameof(customer));
      }
      CoopApi.SetExtendedInformation(customer, information);
    }

    public static bool RemoveExtendedInformation<T>(this Customer customer) where T : class {
      if (customer == null) {
        throw new ArgumentNullException(nameof(customer));
      }
      return CoopApi.RemoveExtendedInformation<T>(customer);
    }

    public static T GetExtendedInformation<T>(this Worker worker) where T : class {
      return CoopApi.GetExtendedInformation<T>(worker);
    }

    public static void SetExtendedInformation<T>(this Worker worker, T information) where T : class {
      if (worker == null) {
        throw new ArgumentNullException(nameof(worker));
      }
      CoopApi.SetExtendedInformation(worker, information);
    }

    public static bool RemoveExtendedInformation<T>(this Worker worker) where T : class {
      if (worker == null) {
        throw new ArgumentNullException(nameof(worker));
      }
      return CoopApi.RemoveExtendedInformation<T>(worker);
    }
  }
}
