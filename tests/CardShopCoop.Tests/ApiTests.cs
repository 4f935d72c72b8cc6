/*
 * Checks the static CoopApi surface on a lone game that never connects: registering the test
 * assembly as a mod, global values, per-object extended information and Harmony patching. Null
 * arguments and a missing binding are expected to raise exceptions. A failed patch is expected to
 * print one console warning, captured through the logger's Console output.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using CardShopCoop.Api;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CardShopCoop.Tests
{
    /// <summary>
    /// A target for the patching test: NoInlining keeps calls to Value going through the method so
    /// a patch takes effect, and Postfix uses Harmony's __result parameter to replace the return
    /// value with 42.
    /// </summary>
    public class Patched
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Value() => 1;

        public static void Postfix(ref int __result) => __result = 42;
    }

    public class ApiTests
    {
        public ApiTests() => Game.Reset();

        [Fact]
        public void RegisterCreatesPersistentBehaviourWithContextAndHarmonyOnce()
        {
            var game = new Game("Solo");
            // The Game constructor has already registered this assembly, so this and the later
            // call are repeats; the test expects one behaviour and, at the end, a single handler
            // entry for one change.
            CoopApi.Register(typeof(Game).Assembly);

            var behaviour = game.Manager.GetComponent<ModBehaviour>();
            Assert.Same(game.Context, behaviour.Context);
            Assert.NotNull(behaviour.Harmony);
            // No server-side component is expected on a game that is not hosting.
            Assert.Null(game.Manager.GetComponent<ServerSide>());
            CoopApi.Register(typeof(Game).Assembly);
            Assert.Same(behaviour, game.Manager.GetComponent<ModBehaviour>());
            Global<Score>.Value = new Score();
            Assert.Single(game.SeenHere());
        }

        [Fact]
        public void CallsBeforeTheBindingOrWithNullsThrow()
        {
            CoopApi.Binding = null;
            // With no binding set, a null assembly still gives ArgumentNullException, so the
            // argument is expected to be checked first.
            Assert.Throws<ArgumentNullException>(() => CoopApi.Register(null));
            Assert.Throws<InvalidOperationException>(() => CoopApi.Register(typeof(Game).Assembly));
            Assert.Throws<InvalidOperationException>(() => CoopApi.RegisterNetworkingBackend(new MemoryBackend("x")));
            Assert.Throws<InvalidOperationException>(() => Global<Score>.Value = new Score());
            Assert.Null(Global<Score>.Value);

            // The extension calls below need a binding, so a game is created before their null
            // arguments are checked.
            new Game("Solo");
            var customer = new Customer();
            Assert.Throws<ArgumentNullException>(() => ((Customer)null).SetExtendedInformation(new Tag()));
            Assert.Throws<ArgumentNullException>(() => customer.SetExtendedInformation<Tag>(null));
            Assert.Throws<ArgumentNullException>(() => Global<Score>.Mutate(null));
        }

        [Fact]
        public void GlobalValueSetsReadsRemovesAndMutates()
        {
            var game = new Game("Solo");

            Global<Score>.Value = new Score { Points = 1 };
            Assert.Equal(1, Global<Score>.Value.Points);
            // Mutate receives the current value and returns what it stored: 1 plus 2 gives 3.
            Assert.Equal(3, Global<Score>.Mutate(score => new Score { Points = score.Points + 2 }).Points);
            Global<Score>.Value = null;
            Assert.Null(Global<Score>.Value);
            // Each entry pairs the old and new value, with an empty side where there is none.
            Assert.Equal(new[] { "score ->1", "score 1->3", "score 3->" }, game.SeenHere());
        }

        [Fact]
        public void ExtendedInformationIsKeptPerObjectAndType()
        {
            var game = new Game("Solo");
            var customer = new Customer();
            var worker = new Worker();
            var tag = new Tag { Label = "vip" };

            customer.SetExtendedInformation(tag);
            worker.SetExtendedInformation(new Tag { Label = "staff" });
            Assert.Same(tag, customer.GetExtendedInformation<Tag>());
            // An object never given a tag reads as null rather than throwing.
            Assert.Null(new InteractableObject().GetExtendedInformation<Tag>());
            Assert.True(customer.RemoveExtendedInformation<Tag>());
            Assert.False(customer.RemoveExtendedInformation<Tag>());
            Assert.Null(customer.GetExtendedInformation<Tag>());
            Assert.Equal("staff", worker.GetExtendedInformation<Tag>().Label);
            // Only the customer's changes appear in this game's log; the worker's tag adds no
            // entry.
            Assert.Equal(new[] { "tag ->vip", "tag vip-> removed" }, game.SeenHere());
        }

        [Fact]
        public void TryPatchPatchesOrWarnsOncePerTarget()
        {
            var game = new Game("Solo");
            var behaviour = game.Manager.GetComponent<ModBehaviour>();
            var postfix = new HarmonyMethod(typeof(Patched), nameof(Patched.Postfix));
            var output = new StringWriter();
            var console = Console.Out;
            // ManualLogSource writes through Console, so redirecting Console.Out captures the
            // plug-in's warnings; the finally block restores it even when an assertion fails.
            Console.SetOut(output);
            try
            {
                Assert.False(behaviour.Patch(typeof(Patched), "Missing", postfix));
                // The same missing target fails twice, but only one warning is expected in total.
                Assert.False(behaviour.Patch(typeof(Patched), "Missing", postfix));
                // A null Harmony instance gives false without adding a missing-target warning.
                Assert.False(CoopHarmony.TryPatch(null, typeof(Patched), nameof(Patched.Value)));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Single(output.ToString().Split('\n'), line => line.Contains("patch target missing"));
            Assert.True(behaviour.Patch(typeof(Patched), nameof(Patched.Value), postfix));
            // Harmony changes the method for the whole process, so Value returns 42 from here on.
            Assert.Equal(42, new Patched().Value());
        }
    }
}
