/*
 * Checks that global values written by any player reach every other game, including one that joins
 * after they were set, and that a client cannot write a host-only type. Values are read per game
 * through each binding's GetGlobalInformation, because the static Global<T> reaches only the game
 * Use made current.
 */
using System;
using CardShopCoop.Api;
using Xunit;

namespace CardShopCoop.Tests
{
    public class GlobalTests
    {
        public GlobalTests() => Game.Reset();

        [Fact]
        public void GlobalValuesReachEveryPlayerAndLateJoiners()
        {
            var ann = new Game("Ann").Host();
            var bob = new Game("Bob").Join();
            Game.Frames(ann, bob);

            ann.Use();
            Global<Score>.Value = new Score { Points = 4 };
            Global<Rules>.Value = new Rules { Max = 9 };
            Game.Frames(ann, bob);
            // The pattern yields 0 instead of throwing when Bob holds no Score, so a missing value
            // fails as a plain mismatch.
            Assert.Equal(4, bob.Use().Binding.GetGlobalInformation(typeof(Score)) is Score score ? score.Points : 0);
            Assert.Contains("score ->4", bob.SeenHere());

            var cat = new Game("Cat").Join();
            // Right after joining, with no frames run, the late joiner holds nothing; both values
            // arrive during the following frames.
            Assert.Null(cat.Binding.GetGlobalInformation(typeof(Score)));
            Game.Frames(ann, bob, cat);
            Assert.Equal(4, ((Score)cat.Binding.GetGlobalInformation(typeof(Score))).Points);
            Assert.Equal(9, ((Rules)cat.Binding.GetGlobalInformation(typeof(Rules))).Max);

            cat.Use();
            // A client's Mutate works from the shared 4, so host and Bob both end at 5.
            Global<Score>.Mutate(current => new Score { Points = current.Points + 1 });
            Game.Frames(ann, bob, cat);
            Assert.Equal(5, ((Score)ann.Binding.GetGlobalInformation(typeof(Score))).Points);
            Assert.Equal(5, ((Score)bob.Binding.GetGlobalInformation(typeof(Score))).Points);
            Assert.Contains("score 4->5", bob.SeenHere());

            bob.Use();
            Global<Score>.Value = null;
            Game.Frames(ann, bob, cat);
            Assert.Null(cat.Binding.GetGlobalInformation(typeof(Score)));
        }

        [Fact]
        public void HostOnlyInformationIsWrittenByTheHostAlone()
        {
            var ann = new Game("Ann").Host();
            var bob = new Game("Bob").Join();
            Game.Frames(ann, bob);

            bob.Use();
            // Bob is a client, so both writing and clearing Rules are expected to throw.
            Assert.Throws<InvalidOperationException>(() => Global<Rules>.Value = new Rules { Max = 1 });
            Assert.Throws<InvalidOperationException>(() => Global<Rules>.Value = null);
            Game.Frames(ann, bob);
            // After frames neither side holds Rules, so the refused writes took effect nowhere.
            Assert.Null(bob.Binding.GetGlobalInformation(typeof(Rules)));
            Assert.Null(ann.Binding.GetGlobalInformation(typeof(Rules)));
        }
    }
}
