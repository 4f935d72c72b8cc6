/*
 * Drives whole sessions between in-process test games: hosting and joining, message delivery, hook
 * order, connection states, stale backend callbacks, backend-driven joins and the lost-session
 * alert. Each test creates Game instances, calls Host or Join, then advances them with
 * Game.Frames. Handshakes and message delivery complete only during those frames. Most assertions
 * compare the ordered lines each game recorded through the test mod's handlers, read back with
 * SeenHere, so a change to those line formats or to hook order breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using CardShopCoop.Api;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Networking;
using CardShopCoop.Runtime;
using CardShopCoop.UI;
using UnityEngine;
using Xunit;

namespace CardShopCoop.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// xUnit constructs this class again for every test, so Game.Reset runs before each one.
        /// </summary>
        public SessionTests() => Game.Reset();

        [Fact]
        public void HostAndJoinExchangeMessagesRunHooksAndLeave()
        {
            var ann = new Game("Ann");
            CoopApi.RegisterNetworkingBackend(ann.Backend);
            ann.Host();
            var bob = new Game("Bob").Join();
            // Join returns before the handshake, so Bob is not yet in game until frames run.
            Assert.False(bob.Context.InGame);
            Game.Frames(ann, bob);

            Assert.Equal(new[] { "Ann", "Bob" }, ann.Context.Players.Select(player => player.Name));
            Assert.Equal(new[] { "Ann", "Bob" }, bob.Context.Players.Select(player => player.Name));
            Assert.True(bob.Context.Players[1].IsSelf && bob.Context.Players[0].IsHost);
            // Behaviour components are added by role: the host gets ServerSide, and the client
            // gets ClientSide but no ServerSide.
            Assert.NotNull(ann.Manager.GetComponent<ServerSide>());
            Assert.NotNull(bob.Manager.GetComponent<ClientSide>());
            Assert.Null(bob.Manager.GetComponent<ServerSide>());

            bob.Use().Context.Broadcast(new Note { Text = "hi" });
            ann.Use().Context.Peers[0].Send(new Note { Text = "hello" });
            // On the host, Context.Send reaches Ann's own handler, as "self from Ann" in her list
            // below, and never appears on Bob's side.
            ann.Context.Send(new Note { Text = "self" });
            Game.Frames(ann, bob);
            bob.Leave();
            Game.Frames(ann, bob);

            // The host sees the session start, Bob's join, the messages in frame order, and
            // finally the disconnect hook reporting Bob's state as Disconnected.
            Assert.Equal(new[] { "started", "joined Bob", "self from Ann auth in game", "hi from Bob auth in game", "left Bob Disconnected" },
                ann.SeenHere());
            // Bob's list has the SessionSide full-join line, only the message sent to him
            // directly, and "stopped" from his own leave.
            Assert.Equal(new[] { "started", "fully joined in game", "hello from Ann auth in game", "stopped" }, bob.SeenHere());
            Assert.Equal(new[] { "Ann" }, ann.Context.Players.Select(player => player.Name));
            Assert.Empty(ann.Context.Peers);
            // Leaving also removes the client-only behaviour.
            Assert.Null(bob.Manager.GetComponent<ClientSide>());
        }

        [Fact]
        public void OnlyStatesPastTheHandshakeAreAuthenticated()
        {
            // Builds a context around a peer in each ConnectionState. Only Transferring and
            // FullyJoined count as authenticated, and a context with a null peer never does.
            var authenticated = Enum.GetValues<ConnectionState>()
                .Where(state => new CoopMessageContext(new CoopPeer(null, default, 1, false, false) { State = state }, true).IsAuthenticated);
            Assert.Equal(new[] { ConnectionState.Transferring, ConnectionState.FullyJoined }, authenticated);
            Assert.False(new CoopMessageContext(null, true).IsAuthenticated);

            var ann = new Game("Ann").Host();
            var bob = new Game("Bob").Join();
            // Right after Join the host connection is still Handshaking, and both ends reach
            // FullyJoined only after frames.
            Assert.Equal(ConnectionState.Handshaking, bob.Context.Host.State);
            Game.Frames(ann, bob);
            Assert.Equal(ConnectionState.FullyJoined, bob.Context.Host.State);
            Assert.Equal(ConnectionState.FullyJoined, ann.Context.Peers[0].State);
        }

        [Fact]
        public void BroadcastExceptSkipsThatPeer()
        {
            var ann = new Game("Ann").Host();
            var bob = new Game("Bob").Join();
            var cat = new Game("Cat").Join();
            Game.Frames(ann, bob, cat);

            // Only Bob's peer is excluded, so Cat still receives the message while Bob does not.
            ann.Use().Context.BroadcastExcept(ann.Context.Peers.First(peer => peer.Name == "Bob"), new Note { Text = "psst" });
            Game.Frames(ann, bob, cat);
            Assert.DoesNotContain(bob.SeenHere(), seen => seen.StartsWith("psst"));
            Assert.Contains("psst from Ann auth in game", cat.SeenHere());
        }

        [Fact]
        public void StaleAttemptCallbacksAreIgnoredAndFailuresAlert()
        {
            var bob = new Game("Bob");
            // With Manual set, the test fires the backend callbacks by hand below instead of
            // letting the join complete.
            bob.Backend.Manual = true;
            bob.Join();
            // The first attempt is captured before the second Join, which makes it stale.
            var stale = bob.Backend.Attempt;
            bob.Join();
            // Callbacks carrying the stale attempt have no effect: they raise no alert and start
            // no session.
            bob.Backend.Callbacks.Failed(stale, "old");
            bob.Backend.Callbacks.BearerReady(stale, new MemoryBearer());
            Assert.False(CoopAlert.Active);
            Assert.False(bob.Context.InSession);

            // A failure on the current attempt raises the alert with the given reason as its
            // Detail.
            bob.Backend.Callbacks.Failed(bob.Backend.Attempt, "refused");
            Assert.Equal("refused", CoopAlert.Detail);

            var offline = new Game("Dan");
            // When the backend reports itself unavailable, Host shows its reason in the alert and
            // never issues the "connect Host" call.
            offline.Backend.Availability = BackendAvailability.No("offline");
            offline.Host();
            Assert.Equal("offline", CoopAlert.Detail);
            Assert.DoesNotContain("connect Host", offline.Backend.Calls);
        }

        [Fact]
        public void BackendJoinRequestJoinsUntilItsHandleIsDisposed()
        {
            var ann = new Game("Ann").Host();
            var bob = new Game("Bob");
            // The returned handle controls the registration. A join requested by the backend first
            // configures it with the given field values, then connects as Join.
            var handle = CoopApi.RegisterNetworkingBackend(bob.Backend);

            bob.Backend.RequestJoin(new FieldValues { [FieldId.IpAddress] = "ann" });
            Game.Frames(ann, bob);
            Assert.Equal(new[] { "configure ann", "connect Join" }, bob.Backend.Calls);
            Assert.Equal(2, ann.Context.Players.Count);

            // Disposing the handle removes the backend, after which RequestJoin makes no calls and
            // the count stays at the two calls from before.
            handle.Dispose();
            Assert.Empty(bob.Binding.Backends.Backends);
            bob.Backend.RequestJoin(new FieldValues());
            Assert.Equal(2, bob.Backend.Calls.Count);
        }

        [Fact]
        public void LostSessionShowsTheAlertThatOnGuiDrawsAndDismisses()
        {
            var ann = new Game("Ann").Host();
            var bob = new Game("Bob").Join();
            Game.Frames(ann, bob);
            ann.Leave();
            CoopAlert.Show("Session lost", "Ann: left the session");
            var output = new StringWriter();
            var console = Console.Out;
            // The test GUI writes its drawing to the console, so output is captured during frames
            // and restored in finally even if a frame throws.
            Console.SetOut(output);
            try
            {
                Game.Frames(ann, bob);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.False(bob.Context.InSession);
            // Leaving as host clears the host role and removes the server-only behaviour.
            Assert.False(ann.Context.IsHost);
            Assert.Null(ann.Manager.GetComponent<ServerSide>());
            Assert.Contains("[GUI] Label: x2", output.ToString());
            Assert.Equal("Ann: left the session", CoopAlert.Detail);
            // Queuing a "Dismiss" click lets the next frame's GUI pass press the alert's button
            // and close it.
            GUI.Clicks.Add("Dismiss");
            Game.Frames(bob);
            Assert.False(CoopAlert.Active);
        }
    }
}
