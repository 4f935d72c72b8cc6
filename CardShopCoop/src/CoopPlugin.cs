/*
 * Entry point BepInEx loads: Awake installs a CoopBinding as CoopApi.Binding and registers this
 * assembly through it, Update ticks the binding each frame, and OnGUI draws the CoopAlert box
 * while an alert is active.
 */
using BepInEx;
using BepInEx.Logging;
using CardShopCoop.Api;
using CardShopCoop.Runtime;
using CardShopCoop.UI;
using UnityEngine;

namespace CardShopCoop
{
    /// <summary>
    /// The plug-in BepInEx starts: installs the API binding, pumps the session each frame and draws
    /// the alert.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class CoopPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "dev.selrivan.cardshopcoop";
        public const string PluginName = "CardShopCoopCommunity";
        public const string PluginVersion = "1.0.0";

        private CoopBinding _binding;

        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            // Both logs are set first, so CoopApi.Log is ready before Register runs any code.
            Log = Logger;
            CoopApi.Log = Logger;
            CoopApi.Binding = _binding = new CoopBinding(gameObject);
            // Must follow the binding install, because CoopApi.Register throws while Binding is
            // null; the plug-in's own messages and behaviours get indexed like any other mod's.
            CoopApi.Register(typeof(CoopPlugin).Assembly);
            Log.LogInfo(PluginName + " " + PluginVersion + " started (modding API " + CoopApi.ApiVersion + ").");
        }

        private void Update() => _binding?.Tick();

        private void OnGUI()
        {
            if (!CoopAlert.Active) return;
            // A 480 by 200 box centred on screen; on a 1920 by 1080 screen its corner is at 720,
            // 440.
            var box = new Rect((Screen.width - 480) / 2f, (Screen.height - 200) / 2f, 480f, 200f);
            GUI.Box(box, CoopAlert.Header);
            GUI.Label(new Rect(box.x + 20f, box.y + 30f, 440f, 24f), CoopAlert.Title);
            GUI.Label(new Rect(box.x + 20f, box.y + 60f, 440f, 80f), CoopAlert.Detail);
            if (CoopAlert.RepeatCount > 1) GUI.Label(new Rect(box.x + 20f, box.y + 150f, 200f, 24f), "x" + CoopAlert.RepeatCount);
            if (GUI.Button(new Rect(box.x + 360f, box.y + 150f, 100f, 30f), "Dismiss")) CoopAlert.Dismiss();
        }
    }
}
