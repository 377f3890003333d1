/*
 * Drives connected IClient instances through friend requests, blocking, matchmaking, direct
 * matches, games, player messages and timers against the StandIn class fixture. Each test gets
 * live clients from Connected, which registers a client and then opens its socket. Handlers built
 * by a Seen instance record each notification under a label. Tests poll with Seen.Until before
 * reading the latest message with Get, so assertions wait for asynchronous pushes instead of
 * racing them. Watch and Matchmake share one Seen across two clients by prefixing labels with the
 * client's role. TimersTests sits in a collection that xUnit does not run in parallel, since it
 * assigns the static Timers.GetTime clock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models;
using ClientNetworking.Models.Friend;
using ClientNetworking.Models.GameServer;
using ClientNetworking.Models.Matchmaking;
using Newtonsoft.Json.Linq;
using Xunit;

public class SocialTests : IClassFixture<StandIn>
{
    /// <summary>
    /// A non-empty external token for every friend call here; the empty-token test shows that an
    /// empty or null value fails with BAD_INPUT before anything is sent.
    /// </summary>
    private const string Ext = "external-token";
    private readonly StandIn _standIn;

    public SocialTests(StandIn standIn) => _standIn = standIn;

    /// <summary>
    /// Registers through the fixture with the chosen serialization and then connects.
    /// SocketTests.Connect asserts that there was no error and that the success callback ran, so
    /// callers get a client whose socket is already up. FlatBuffers is the default, and the JSON
    /// tests pass JSON.
    /// </summary>
    private async Task<IClient> Connected(SerializationFormat format = SerializationFormat.FlatBuffers)
    {
        var client = await _standIn.Registered(_standIn.Builder(format));
        await SocketTests.Connect(client);
        return client;
    }

    /// <summary>Collects what a handler gets, by handler name.</summary>
    private sealed class Seen
    {
        /// <summary>
        /// A concurrent queue, because handlers may fire off the test thread while the test reads.
        /// Entries keep their arrival order, so the last entry for a label is its newest message.
        /// </summary>
        public readonly ConcurrentQueue<(string name, object message)> All = new ConcurrentQueue<(string, object)>();

        /// <summary>
        /// The handler ignores its sender argument and records the message under name, so one Seen
        /// can serve several clients and labels.
        /// </summary>
        public MessageHandler<T> Into<T>(string name) => (_, m) => All.Enqueue((name, m));

        /// <summary>
        /// Casts the newest message for name to T. Enumerable.Last throws InvalidOperationException
        /// when nothing matches, so wait with Until first.
        /// </summary>
        public T Get<T>(string name) => (T)All.Last(e => e.name == name).message;

        public int Count(string name) => All.Count(e => e.name == name);

        /// <summary>
        /// Polls through StandIn.Until until at least count messages carry name; name also becomes
        /// the label that Until is given.
        /// </summary>
        public Task Until(string name, int count = 1) => StandIn.Until(() => Count(name) >= count, name);
    }

    [Fact]
    public async Task FriendRequestsFriendshipsAndBlocks()
    {
        // Both a and c send a request to b, so b has two incoming requests: it accepts one and
        // rejects the other.
        var (a, b, c) = (await Connected(), await Connected(), await Connected());
        var seen = new Seen();
        // Each handler sits on the client that should receive that notification: b gets requests
        // and a removal, a gets the acceptance, friend lists and statuses, and c gets the
        // rejection.
        b.OnFriendRequestReceived = seen.Into<FriendRequestReceivedNotification>("received");
        a.OnFriendRequestAccepted = seen.Into<FriendRequestAcceptedNotification>("accepted");
        c.OnFriendRequestRejected = seen.Into<FriendRequestRejectedNotification>("rejected");
        a.OnGetAllFriendsResponse = seen.Into<GetAllFriendsResponse>("friends");
        a.OnFriendOnlineStatus = seen.Into<FriendOnlineStatusNotification>("online");
        b.OnFriendRemoved = seen.Into<FriendRemovedNotification>("removed");
        var avatar = new List<string> { "avatar" };

        // StandIn.Ok supplies success and failure callbacks (s, f) and returns the success
        // payload. a asks for the avatar key, while c passes null for the keys.
        await StandIn.Ok<FriendOperationResponse>((s, f) => a.SendFriendRequestAsync(Ext, b.AccountId, "B", avatar, s, f));
        await StandIn.Ok<FriendOperationResponse>((s, f) => c.SendFriendRequestAsync(Ext, b.AccountId, "B", null, s, f));
        await seen.Until("received", 2);
        // The first entry is taken rather than the last because b receives two requests; the test
        // expects a's request, which was awaited first.
        var received = (FriendRequestReceivedNotification)seen.All.First(e => e.name == "received").message;
        // The profile key asked for as avatar comes back with the data dragon, and the signed
        // account id carries a's id.
        Assert.Equal((a.AccountId, "dragon", a.AccountId), (received.ptcsAccountId, received.friendProfileData.Single().data, received.signedAccountId.accountId));

        var outgoing = await StandIn.Ok<GetAllFriendRequestsResponse>((s, f) => a.GetAllFriendRequestsAsync(Ext, avatar, s, f));
        // b is reported online because it is connected.
        Assert.Equal((b.AccountId, true), (outgoing.outgoingFriendRequests.Single().friendAccountId, outgoing.outgoingFriendRequests.Single().online));
        var incoming = await StandIn.Ok<GetAllFriendRequestsResponse>((s, f) => b.GetAllFriendRequestsAsync(Ext, s, f));
        // The overload without a key list; incoming requests are expected in send order, a and
        // then c.
        Assert.Equal(new[] { a.AccountId, c.AccountId }, incoming.incomingFriendRequests.Select(r => r.friendAccountId));

        await StandIn.Ok<FriendOperationResponse>((s, f) => b.AcceptFriendRequestAsync(Ext, a.AccountId, avatar, s, f));
        await StandIn.Ok<FriendOperationResponse>((s, f) => b.RejectFriendRequestAsync(Ext, c.AccountId, s, f));
        await seen.Until("accepted");
        await seen.Until("rejected");
        Assert.Equal((b.AccountId, "dragon"), (seen.Get<FriendRequestAcceptedNotification>("accepted").ptcsAccountId, seen.Get<FriendRequestAcceptedNotification>("accepted").friendProfileData.Single().data));
        Assert.Equal(b.AccountId, seen.Get<FriendRequestRejectedNotification>("rejected").ptcsAccountId);
        // Rejecting c's request a second time fails with status 404 because it was already
        // rejected; the success callback can be null since only f is used.
        Assert.Equal(404, (await StandIn.Fails(f => b.RejectFriendRequestAsync(Ext, c.AccountId, null, f))).status);

        // These calls return nothing, so their results arrive through OnGetAllFriendsResponse and
        // OnFriendOnlineStatus. Two status queries, one with the token and one without, yield two
        // online notifications.
        a.GetAllFriends(Ext, avatar);
        a.GetFriendOnlineStatus(b.AccountId);
        a.GetFriendOnlineStatus(b.AccountId, Ext);
        await seen.Until("friends");
        await seen.Until("online", 2);
        var friend = seen.Get<GetAllFriendsResponse>("friends").friendInfos.Single();
        Assert.Equal((b.AccountId, true, "dragon"), (friend.friendAccountId, friend.isOnline, friend.friendProfileData.Single().data));
        Assert.All(seen.All.Where(e => e.name == "online").Select(e => (FriendOnlineStatusNotification)e.message), o => Assert.True(o.online && o.ptcsAccountId == b.AccountId));

        // Removal notifies b, with a's id as ptcsAccountId.
        Assert.NotNull(await StandIn.Ok<RemoveFriendResponse>((s, f) => a.RemoveFriendAsync(Ext, b.AccountId, s, f)));
        await seen.Until("removed");
        Assert.Equal(a.AccountId, seen.Get<FriendRemovedNotification>("removed").ptcsAccountId);

        // After a blocks c, the blocked list holds only c; after unblocking, the list is empty.
        await StandIn.Ok<FriendOperationResponse>((s, f) => a.BlockFriendRequestAsync(Ext, c.AccountId, s, f));
        var blocked = await StandIn.Ok<GetAllBlockedResponse>((s, f) => a.GetAllBlockedAsync(Ext, s, f));
        Assert.Equal(c.AccountId, blocked.blockedInfos.Single().blockedAccountId);
        Assert.NotNull(await StandIn.Ok<UnblockUserResponse>((s, f) => a.UnblockUserAsync(Ext, c.AccountId, s, f)));
        Assert.Empty((await StandIn.Ok<GetAllBlockedResponse>((s, f) => a.GetAllBlockedAsync(Ext, s, f))).blockedInfos);
    }

    [Fact]
    public async Task FriendCallsWithoutAnExternalTokenFailBeforeSending()
    {
        // a is registered but never connected, while b is connected and counts requests. Any call
        // that reached the server would show up in b's counter.
        var (a, b) = (await _standIn.Registered(), await Connected());
        var received = 0;
        b.OnFriendRequestReceived = (_, __) => received++;
        // Each call passes an empty token, or null for RemoveFriendAsync, and each one must fail
        // with status 400 and BAD_INPUT.
        var calls = new Func<ErrorHandler, Task>[]
        {
            f => a.SendFriendRequestAsync("", b.AccountId, "B", null, null, f),
            f => a.GetAllFriendRequestsAsync("", null, f),
            f => a.GetAllFriendRequestsAsync("", null, null, f),
            f => a.AcceptFriendRequestAsync("", b.AccountId, null, null, f),
            f => a.RejectFriendRequestAsync("", b.AccountId, null, f),
            f => a.BlockFriendRequestAsync("", b.AccountId, null, f),
            f => a.RemoveFriendAsync(null, b.AccountId, null, f),
            f => a.GetAllBlockedAsync("", null, f),
            f => a.UnblockUserAsync("", b.AccountId, null, f),
        };
        foreach (var call in calls)
        {
            var failure = await StandIn.Fails(call);
            Assert.Equal((400, (int)ServiceErrorCode.BAD_INPUT), (failure.status, failure.error.FirstError.code));
        }
        // The overload without callbacks is awaited, and then 200 ms are allowed for a push;
        // received staying at 0 shows that no request went out.
        await a.SendFriendRequestAsync("", b.AccountId, "B", null);
        await Task.Delay(200);
        Assert.Equal(0, received);
    }

    /// <summary>
    /// Labels every handler with who, for example a join or b message, so that two clients can
    /// share one Seen and Get can tell them apart.
    /// </summary>
    private static void Watch(IClient client, Seen seen, string who)
    {
        client.OnCancellationToken = seen.Into<CancellationToken>(who + " token");
        client.OnJoinGame = seen.Into<JoinGame>(who + " join");
        client.OnMatchmakingDenied = seen.Into<MatchmakingDenied>(who + " denied");
        client.OnMatchmakingCancelled = seen.Into<MatchmakingCancelled>(who + " cancelled");
        client.OnSignedMatchContext = seen.Into<SignedMatchContext>(who + " context");
        client.OnDirectMatchInvitation = seen.Into<DirectMatchInvitation>(who + " invitation");
        client.OnPlayerMessage = seen.Into<PlayerMessage>(who + " message");
    }

    /// <summary>
    /// a begins with txid 11 and a one-byte context, and the test waits for a's cancellation token
    /// so that a is queued before b begins with txid 22. Once both JoinGame messages arrive, a's
    /// ticket is returned.
    /// </summary>
    private static async Task<string> Matchmake(IClient a, IClient b, Seen seen)
    {
        a.SendBeginMatchmaking(11, new byte[] { 1 });
        await seen.Until("a token");
        b.SendBeginMatchmaking(22);
        await seen.Until("a join");
        await seen.Until("b join");
        return seen.Get<JoinGame>("a join").ticket;
    }

    [Fact]
    public async Task MatchmakingPairsTwoWaitingAccounts()
    {
        var (a, b) = (await Connected(), await Connected());
        var seen = new Seen();
        Watch(a, seen, "a");
        Watch(b, seen, "b");

        var ticket = await Matchmake(a, b, seen);
        // b's JoinGame carries its own txid, 22, and the same ticket as a's.
        Assert.Equal((22L, ticket), (seen.Get<JoinGame>("b join").txid, seen.Get<JoinGame>("b join").ticket));
        // a's JoinGame echoes txid 11 and the mmToken from the cancellation token a received on
        // entering the queue.
        Assert.Equal((11L, seen.Get<CancellationToken>("a token").mmToken), (seen.Get<JoinGame>("a join").txid, seen.Get<JoinGame>("a join").mmToken));
        Assert.True(seen.Get<CancellationToken>("b token").signature.Length > 0);

        // Two begins are sent back to back after the match. The test expects a denial with
        // MatchmakerEngineDeniedEntry for txid 34, then a cancellation that echoes txid 35.
        a.SendBeginMatchmaking(33);
        a.SendBeginMatchmaking(34);
        await seen.Until("a denied");
        Assert.Equal((34L, ErrorCodes.MatchmakerEngineDeniedEntry), (seen.Get<MatchmakingDenied>("a denied").txid, seen.Get<MatchmakingDenied>("a denied").errorCode));
        a.SendCancelMatchmaking(35);
        await seen.Until("a cancelled");
        Assert.Equal(35, seen.Get<MatchmakingCancelled>("a cancelled").txid);
    }

    [Fact]
    public async Task DirectMatchesAreProposedAcceptedAndCancelled()
    {
        var (a, b) = (await Connected(), await Connected());
        var seen = new Seen();
        Watch(a, seen, "a");
        Watch(b, seen, "b");
        // The target carries only b's account id, with 0 and null in the other fields.
        var target = new SignedAccountId(b.AccountId, 0, null);

        // Proposal with txid 1 and a shared context of deck. a gets a SignedMatchContext, and b
        // gets an invitation with a's id, the same bytes and the same mmToken.
        a.SendProposeDirectMatch(new ProposeDirectMatch(1, target, Encoding.UTF8.GetBytes("deck")));
        await seen.Until("a context");
        await seen.Until("b invitation");
        var invitation = seen.Get<DirectMatchInvitation>("b invitation");
        Assert.Equal((a.AccountId, "deck", seen.Get<SignedMatchContext>("a context").mmToken), (invitation.sourceAccountId, Encoding.UTF8.GetString(invitation.sharedContext), invitation.mmToken));

        // b accepts by handing the invitation back, and both sides then get JoinGame with one
        // shared ticket.
        b.SendAcceptDirectMatch(new AcceptDirectMatch(2, invitation, null));
        await seen.Until("a join");
        await seen.Until("b join");
        Assert.Equal(seen.Get<JoinGame>("a join").ticket, seen.Get<JoinGame>("b join").ticket);

        // A second proposal with no context. Get returns the newest context, so the cancel refers
        // to this proposal, and b receives MatchmakingCancelled.
        a.SendProposeDirectMatch(new ProposeDirectMatch(3, target, null));
        await seen.Until("a context", 2);
        a.SendCancelDirectMatch(new CancelDirectMatch(target, seen.Get<SignedMatchContext>("a context")));
        await seen.Until("b cancelled");
    }

    [Fact]
    public async Task GamesAreJoinedByTicketAndCarryMessagesWithTimers()
    {
        var (a, b) = (await Connected(), await Connected());
        var seen = new Seen();
        Watch(a, seen, "a");
        Watch(b, seen, "b");
        var ticket = await Matchmake(a, b, seen);

        // Joining with the ticket string returns the game id, which CurrentGameId then also
        // reports.
        var game = (await StandIn.Ok<JoinGameResponse>((s, f) => a.JoinGameAsync(ticket, s, f))).gameId;
        Assert.Equal(game, a.CurrentGameId());
        // b joins through the JoinGameRequest overload, using its own mmToken and fixed one-byte
        // values for the other fields.
        var context = new SignedMatchContext(seen.Get<JoinGame>("b join").mmToken, 1, new byte[] { 1 }, new byte[] { 2 });
        Assert.Equal(game, (await StandIn.Ok<JoinGameResponse>((s, f) => b.JoinGameAsync(new JoinGameRequest(ticket, context), s, f))).gameId);
        // An unknown ticket fails with 404 and GameServerInvalidTicket, and the failed join leaves
        // CurrentGameId unchanged.
        var unknown = await StandIn.Fails(f => a.JoinGameAsync("ticket-none", null, f));
        Assert.Equal((404, ErrorCodes.GameServerInvalidTicket), (unknown.status, unknown.error.FirstError.code));
        Assert.Equal(game, a.CurrentGameId());

        // After emitting, the newest metrics batch the fixture recorded for a is expected to be
        // tagged with the current game id.
        a.IncrementMetric("in.game", "1");
        await a.EmitMetrics();
        var emitted = await _standIn.Control("emitted", new { account = a.AccountId });
        Assert.Equal(game, (string)emitted["metrics"].Last()["gameId"]);

        var info = await StandIn.Ok<ServiceInfoResponse>((s, f) => a.GetServiceInfoAsync(s, f));
        Assert.Equal(("stand-in", 0L, "1"), (info.image, info.timeTravelOffset, info.dependencyVersions["stand-in"]));

        // The anonymous object is sent as JSON; b's PlayerMessage holds the text {"move":"e4"} and
        // the same game id.
        a.SendGameMessage(GameMessage.FromJson(game, new { move = "e4" }));
        await seen.Until("b message");
        Assert.Equal(("{\"move\":\"e4\"}", game), (seen.Get<PlayerMessage>("b message").AsString(), seen.Get<PlayerMessage>("b message").gameId));
        // Timers is static; the test expects a turn timer of 30000 ms to be in place after this
        // exchange.
        Assert.Equal(30000, Timers.GetTimer("turn").DurationMilliseconds);
    }

    [Fact]
    public async Task JsonCarriesAFriendCallAndAMatchmakingExchange()
    {
        // The same flows over JSON serialization on both clients.
        var (a, b) = (await Connected(SerializationFormat.JSON), await Connected(SerializationFormat.JSON));
        var seen = new Seen();
        b.OnFriendRequestReceived = seen.Into<FriendRequestReceivedNotification>("received");
        Watch(a, seen, "a");
        Watch(b, seen, "b");

        await StandIn.Ok<FriendOperationResponse>((s, f) => a.SendFriendRequestAsync(Ext, b.AccountId, "B", new List<string> { "title" }, s, f));
        await seen.Until("received");
        // Asking for the title key yields Rookie as the profile data.
        Assert.Equal("Rookie", seen.Get<FriendRequestReceivedNotification>("received").friendProfileData.Single().data);
        var ticket = await Matchmake(a, b, seen);
        Assert.StartsWith("ticket-", ticket);
    }

    [Fact]
    public async Task PlayerMessagesAreSampledAndSetTimersWithoutStoppingTheHandler()
    {
        var client = await Connected(SerializationFormat.JSON);
        var handled = 0;
        client.OnPlayerMessage = (_, __) => handled++;
        // Builds a push body aimed at this client, with the given timers inside the PlayerMessage.
        object Message(object timers) => new { account = client.AccountId, pay = "PlayerMessage", body = new { gameId = "g", message = new byte[] { 1 }, timers } };

        // Twenty-one pushes with clock durations from 1000 to 1020 ms. Each message replaces the
        // clock timer, so the last one, i = 20, leaves 1020.
        for (var i = 0; i < 21; i++) await _standIn.Control("push", Message(new[] { new { tag = "clock", durationMilliseconds = 1000 + i } }));
        await StandIn.Until(() => handled == 21, "21 messages");
        Assert.Equal(1020, Timers.GetTimer("clock").DurationMilliseconds);
        // The timer list holds only null, yet the handler still runs, bringing handled to 22; the
        // failure shows up as one settimers exception metric.
        await _standIn.Control("push", Message(new object[] { null }));
        await StandIn.Until(() => handled == 22, "the message with a broken timer");

        await client.EmitMetrics();
        var metrics = (await _standIn.Control("emitted", new { account = client.AccountId }))["metrics"].SelectMany(m => m["metrics"]);
        // Twenty-two messages arrived, but the received-message metric holds just two entries,
        // with info 1 and 21.
        Assert.Equal(new[] { "1", "21" }, metrics.Where(m => (string)m["name"] == "net.api.rx.game.msg").Select(m => (string)m["info"]));
        Assert.Single(metrics, m => (string)m["name"] == "net.api.exception.settimers");
    }
}

/// <summary>
/// xUnit runs this collection without parallelism, so tests placed in it never run alongside tests
/// from other collections.
/// </summary>
[CollectionDefinition("clock", DisableParallelization = true)]
public class ClockCollection
{
}

[Collection("clock")]
public class TimersTests
{
    [Fact]
    public void ASetTimerCountsElapsedAndRemainingTimeFromTheSet()
    {
        // A hand-driven clock, assigned through GetTime and advanced by changing now, keeps the
        // elapsed values exact.
        var now = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        Timers.GetTime = () => now;
        // With 5999 ms and 2500 ms elapsed, there are 2 whole seconds elapsed and 3499 ms, or 3
        // whole seconds, remaining; both second values round down.
        Timers.SetTimers(new List<GameTimer> { new GameTimer { tag = "turn", durationMilliseconds = 5999 } });
        var timer = Timers.GetTimer("turn");

        now = now.AddMilliseconds(2500);
        Assert.Equal((2500, 2, 3499, 3, false), (timer.GetElapsedTimeMillis(), timer.GetElapsedTime(), timer.GetTimeRemainingMillis(), timer.GetTimeRemaining(), timer.IsExpired()));
        // After 7500 ms in total, the remaining time clamps to 0 and the timer reports itself
        // expired. An unknown tag gives null.
        now = now.AddSeconds(5);
        Assert.Equal((0, 0, true), (timer.GetTimeRemainingMillis(), timer.GetTimeRemaining(), timer.IsExpired()));
        Assert.Null(Timers.GetTimer("other"));
    }
}
