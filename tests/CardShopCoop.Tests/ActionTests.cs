/*
 * Exercises the action pipeline across three in-memory games: Ann hosts while Bob and Cat join,
 * and each action is submitted under whichever game Use made current. Each test reads what the
 * test mod's handlers logged for each game through SeenHere. It checks local prediction, delivery
 * to the other players, undo on refusal and the ledger's callback flags. Remote effects only
 * appear after Frames has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardShopCoop.Api;
using CardShopCoop.Modules.Actions;
using CardShopCoop.Modules.World;
using Xunit;

namespace CardShopCoop.Tests
{
    public class ActionTests
    {
        /// <summary>
        /// Seen and any alert are static, so each test starts from an empty log.
        /// </summary>
        public ActionTests() => Game.Reset();

        private static (Game Ann, Game Bob, Game Cat) Session()
        {
            // Ann hosts before the joins because MemoryBackend links each join to the latest host
            // bearer; the closing Reset drops entries logged while connecting.
            var ann = new Game("Ann").Host();
            var bob = new Game("Bob").Join();
            var cat = new Game("Cat").Join();
            Game.Frames(ann, bob, cat);
            Game.Reset();
            return (ann, bob, cat);
        }

        [Fact]
        public void SubmittedActionIsPredictedThenAppliedOnceByEveryOtherPlayer()
        {
            var (ann, bob, cat) = Session();
            // The static ActionRuntime acts for the game set by Use, so Bob must be current before
            // he submits.
            bob.Use();
            var id = ActionRuntime.Submit(new AddPoints { Points = 5 });
            // Before any frame runs, Bob already has the effect: the action is expected to apply
            // locally at submit and stay pending until answered.
            Assert.Equal(new[] { "apply 5" }, bob.SeenHere());
            Assert.True(ActionRuntime.IsPending(id));

            Game.Frames(ann, bob, cat);
            Assert.Equal(new[] { "apply 5" }, ann.SeenHere());
            // Bob still has one entry after the round trip, so the confirmation is expected not to
            // apply his prediction a second time.
            Assert.Equal(new[] { "apply 5" }, bob.SeenHere());
            Assert.Equal(new[] { "apply 5" }, cat.SeenHere());
            Assert.False(bob.Use().Binding.IsPending(id));

            ann.Use();
            ActionRuntime.Submit(new AddPoints { Points = 7 });
            Game.Frames(ann, bob, cat);
            Assert.Equal(new[] { "apply 5", "apply 7" }, cat.SeenHere());
        }

        [Fact]
        public void DeniedOrRejectedActionIsUndoneOnItsSender()
        {
            var (ann, bob, cat) = Session();
            bob.Use();
            // A negative amount is expected to be turned away: Bob's prediction is undone and then
            // reported rejected, in that order, and no one else sees it.
            ActionRuntime.Submit(new AddPoints { Points = -1 });
            Game.Frames(ann, bob, cat);
            Assert.Equal(new[] { "apply -1", "undo -1", "rejected -1" }, bob.SeenHere());
            Assert.Empty(ann.SeenHere());
            Assert.Empty(cat.SeenHere());

            bob.Use();
            ActionRuntime.Submit(new Sell { Refuse = true });
            ActionRuntime.Submit(new Sell());
            // The count is still the three entries from the rejected action, so a submitted sale
            // is expected to log nothing on its sender until answered.
            Assert.Equal(3, bob.SeenHere().Count);
            Game.Frames(ann, bob, cat);
            Assert.Equal(new[] { "undo sale closed", "merge paid" }, bob.SeenHere().Skip(3));
        }

        [Fact]
        public void AdmissionGateRollsBackOnlyWhatDoesNotFit()
        {
            var (ann, bob, cat) = Session();
            bob.Use();
            // With capacity 5 and 3 used, a request of 3 would reach 6, while one of 2 reaches
            // exactly 5; only one undo is expected, and neither stays pending.
            var refused = ActionRuntime.Submit(new Restock { Used = 3, Capacity = 5, Requested = 3 });
            var admitted = ActionRuntime.Submit(new Restock { Used = 3, Capacity = 5, Requested = 2 });
            Game.Frames(ann, bob, cat);

            Assert.Equal(new[] { "undo restock" }, bob.SeenHere());
            Assert.False(bob.Use().Binding.IsPending(refused) || bob.Binding.IsPending(admitted));
        }

        [Fact]
        public void WorldIntentCarriesTheLedgerIdAndTheStateAnswerSettlesIt()
        {
            var (ann, bob, cat) = Session();
            bob.Use();
            var applied = 0;
            // The apply callback runs at once, so applied is 1 before any frame; the undo callback
            // would bring it back to 0.
            var id = WorldAction.Submit(WorldAction.ShelvesScope, new PlaceIntent(), () => applied++, () => applied--);
            Assert.Equal(1, applied);
            Assert.True(ActionLedger.IsPending(id));

            Game.Frames(ann, bob, cat);
            // Only the host logs the intent, and its entry names the id returned by Submit twice.
            Assert.Equal(new[] { "place " + id + " " + id }, ann.SeenHere());
            bob.Use();
            // Frames leaves Cat in use, so Bob is made current again; a state answer with the same
            // id settles the pending entry.
            WorldAction.Ack(new PlaceState { ActionId = id });
            Assert.False(ActionLedger.IsPending(id));
        }

        [Fact]
        public void LedgerSettlesAppliesAndRollsBackAsItsWordsSay()
        {
            new Game("Solo");
            var log = new List<string>();
            // The flags are read when the callback runs, not when it is made, so each entry shows
            // the ledger's state during that call.
            Action note(string what) => () => log.Add(what + (ActionLedger.IsApplying ? " applying" : "") + (ActionLedger.IsReconciling ? " reconciling" : ""));
            Guid Submit() => ActionLedger.Submit("key", null, null, note("undo"), note("rejected"));

            // Nothing is logged under own, so acknowledging the sender's own pending id is
            // expected to settle it without running the given callback.
            var own = Submit();
            ActionLedger.AckOrApply(own, note("own"));
            // An id the ledger never issued has its callback run as an apply.
            ActionLedger.AckOrApply(Guid.NewGuid(), note("other"));
            Assert.False(ActionLedger.IsPending(own));
            ActionLedger.Confirm(Submit(), note("confirm"));
            ActionLedger.ApplyAuthoritative(Submit(), note("host"));
            Assert.True(ActionLedger.Rollback(Submit(), false));
            var undone = Submit();
            Assert.True(ActionLedger.Rollback(undone, true));
            // A second rollback of the same id is expected to report false.
            Assert.False(ActionLedger.Rollback(undone, true));

            // Undo entries carry both flags while rejected entries carry only reconciling; both
            // flags must be off again once the calls return.
            Assert.Equal(new[] { "other applying", "confirm applying", "host applying reconciling", "rejected reconciling",
                "undo applying reconciling", "rejected reconciling" }, log);
            Assert.False(ActionLedger.IsApplying || ActionLedger.IsReconciling);
            // Solo never hosted or joined, so submitting an action there is expected to throw.
            Assert.Throws<InvalidOperationException>(() => ActionRuntime.Submit(new AddPoints()));
        }
    }
}
