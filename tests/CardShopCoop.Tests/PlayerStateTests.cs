/*
 * Checks that each test game holds the last state it received from the other player, and how
 * PlayerState.SetHold decides what to keep from one hold byte. The first test writes Bob's and
 * Ann's local position and Bob's held cards, runs frames, and reads each side's view of the other
 * through GetPlayerState. It then removes that view by having Bob leave. The second test calls
 * SetHold on a fresh PlayerState with several hold kinds and checks which of the item and card
 * lists survive.
 */
using System;
using System.Linq;
using System.Threading;
using CardShopCoop.Api;
using UnityEngine;
using Xunit;

namespace CardShopCoop.Tests
{
    public class PlayerStateTests
    {
        [Fact]
        public void EachPlayerSeesTheOthersLastReceivedState()
        {
            var ann = new Game("Ann").Host();
            var bob = new Game("Bob").Join();
            bob.Local.Position = new Vector3(1f, 2f, 3f);
            bob.Local.Hold = (byte)PlayerHoldState.Cards;
            bob.Local.HoldCards = new[] { new CardData { CardId = 11 } };
            ann.Local.Position = new Vector3(4f, 0f, 0f);
            // The values written to Local reach the other game only while frames run, so every
            // read below depends on this call.
            Game.Frames(ann, bob);

            // Players are listed host first, so on Ann's side index 1 is Bob.
            var bobsRef = ann.Context.Players[1];
            var state = ann.Use().Context.GetPlayerState(bobsRef);
            // GetPlayerState returns the same object the player reference holds, so the `state`
            // kept here keeps reflecting later updates, including the leave below.
            Assert.Same(state, bobsRef.State);
            Assert.Equal(2f, state.Position.y);
            Assert.Equal(PlayerHoldState.Cards, state.Hold);
            Assert.Equal(11, state.HeldCards.Single().CardId);
            Assert.Equal(4f, bob.Context.GetPlayerState(bob.Context.Players[0]).Position.x);
            // A player's own state has zero Age.
            Assert.Equal(TimeSpan.Zero, ann.Context.GetPlayerState(ann.Context.Self.Player).Age);
            var age = state.Age;
            // Age keeps growing with no new frames, so a 20 ms sleep is enough to see it rise.
            Thread.Sleep(20);
            Assert.True(state.Age > age);

            bob.Leave();
            Game.Frames(ann, bob);
            // The kept object turns unavailable and the lookup returns null once Bob's leave has
            // been processed by frames.
            Assert.False(state.IsAvailable);
            Assert.Null(ann.Context.GetPlayerState(bobsRef));
        }

        [Fact]
        public void SetHoldKeepsWhatTheHoldKindCarries()
        {
            var state = new PlayerState(1, false);
            // For hold kind 1 the first value works as the big-box flag (1 sets it, 0 clears it),
            // and only the values after it become item types, so {1, 7} yields {7}.
            state.SetHold(1, new[] { 1, 7 }, null);
            Assert.True(state.IsHoldingBigBox);
            Assert.Equal(new[] { (EItemType)7 }, state.HeldItemTypes);
            state.SetHold(1, new[] { 0, 7 }, null);
            Assert.False(state.IsHoldingBigBox);

            // Kind 2 keeps every item value, the repeated 3 included, and drops the cards it is
            // given.
            state.SetHold(2, new[] { 3, 3, 5 }, new[] { new CardData() });
            Assert.Equal(3, state.HeldItemTypes.Count);
            Assert.Empty(state.HeldCards);

            var card = new CardData { CardId = 5, Foil = true };
            // Kind 3 keeps only cards and skips the null entry. The stored card is a separate
            // object that still has Foil set.
            state.SetHold(3, new[] { 3 }, new[] { card, null });
            Assert.Empty(state.HeldItemTypes);
            Assert.NotSame(card, state.HeldCards.Single());
            Assert.True(state.HeldCards[0].Foil);

            // An unknown byte such as 9 reads as None, yet HoldByte still returns the raw 9, and
            // neither list keeps anything.
            state.SetHold(9, new[] { 1, 7 }, new[] { card });
            Assert.Equal(PlayerHoldState.None, state.Hold);
            Assert.Equal(9, state.HoldByte);
            Assert.Empty(state.HeldItemTypes);
            Assert.Empty(state.HeldCards);
        }
    }
}
