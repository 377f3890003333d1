/*
 * Exercises the socket side of Client against the StandIn fixture. The tests cover session start,
 * disconnect and dispose, pings and server time, pushed messages, remote closes, reconnects that
 * resend unreceipted commands, receipt handling, token expiry and refresh, injected debug events,
 * heartbeat timeouts, JSON framing and the example program. Tests act on the server side through
 * _standIn.Control commands such as push, frame, close, receipts, claims and emitted, then poll
 * with StandIn.Until for the client's reaction. Pings, Events and Emitted expose pong texts, the
 * client's websocket event dump and what the fixture recorded for an account. Connect is also used
 * by SocialTests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models;
using ClientNetworking.Models.Account;
using ClientNetworking.Models.WebSocket;
using ClientNetworking.Socket;
using Newtonsoft.Json.Linq;
using StandInBackend;
using Xunit;

public class SocketTests : IClassFixture<StandIn>
{
    private readonly StandIn _standIn;

    public SocketTests(StandIn standIn) => _standIn = standIn;

    /// <summary>
    /// Two-second connect and reconnect timeouts keep the tests that expect a failed connect short.
    /// </summary>
    private static WebSocketSettings Quick => new WebSocketSettings { ConnectAttemptTimeout = TimeSpan.FromSeconds(2), ReconnectTimeout = TimeSpan.FromSeconds(2) };

    /// <summary>
    /// If the error callback fired, the test fails with the error and its network exception;
    /// otherwise the success callback must already have run by the time ConnectAsync completes.
    /// </summary>
    internal static async Task Connect(IClient client)
    {
        ErrorResponse error = null;
        var connected = false;
        await client.ConnectAsync(_ => connected = true, (_, e) => error = e);
        Assert.True(error == null, error + " " + error?.networkException);
        Assert.True(connected);
    }

    /// <summary>
    /// The cast to Client exposes internal members. OnNetworkStatusChange is set before connecting
    /// so that the first Reconnecting is captured, and the list is locked because changes may be
    /// raised off the test thread.
    /// </summary>
    private async Task<(Client client, List<NetworkStatus> statuses)> Connected(ClientBuilder builder = null)
    {
        var client = (Client)await _standIn.Registered(builder);
        var statuses = new List<NetworkStatus>();
        client.OnNetworkStatusChange = status => { lock (statuses) statuses.Add(status); };
        await Connect(client);
        return (client, statuses);
    }

    /// <summary>
    /// Replaces OnPing, so only the newest Pings queue on a client receives pongs.
    /// </summary>
    private static ConcurrentQueue<string> Pings(IClient client)
    {
        var pings = new ConcurrentQueue<string>();
        client.OnPing = (_, ping) => pings.Enqueue(ping.message);
        return pings;
    }

    /// <summary>
    /// A snapshot taken at call time; call it again to see later events.
    /// </summary>
    private static List<string> Events(IClient client)
    {
        var events = new List<string>();
        client.DumpWebsocketEvents(events.Add);
        return events;
    }

    /// <summary>
    /// Keeps only error messages and drops plain log lines.
    /// </summary>
    private class ErrorLog : IClientLogger
    {
        public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();
        public void Log(string message) { }
        public void Error(string message) => Errors.Enqueue(message);
    }

    private Task<JObject> Emitted(IClient client) => _standIn.Control("emitted", new { account = client.AccountId });

    [Fact]
    public async Task ConnectStartsASessionOncePerPlaySession()
    {
        // The custom mode field is sent after the default device and platform fields.
        var (client, statuses) = await Connected(_standIn.Builder().WithSessionField("mode", "ranked"));

        // Even the first connect passes through Reconnecting before Connected.
        Assert.Equal(new[] { NetworkStatus.Reconnecting, NetworkStatus.Connected }, statuses);
        Assert.True(client.IsConnected);
        // The start may be recorded after ConnectAsync returns, hence the poll; Result blocks
        // inside the predicate.
        await StandIn.Until(() => Emitted(client).Result["sessionStarts"].Count() == 1, "the session start");
        var start = (await Emitted(client))["sessionStarts"][0];
        Assert.Equal("data of " + client.AccountId, (string)start["AccountData"]);
        Assert.Equal(new[] { "device_id=device-1", "device_type=WINDOWS", "os_platform=Linux", "mode=ranked" }, start["Fields"].Select(f => f["Name"] + "=" + f["Value"]));

        // A disconnect and reconnect in the same play session; the pong proves the socket is live
        // again, yet only one session start is recorded.
        await client.DisconnectAsync();
        await Connect(client);
        var pings = Pings(client);
        client.SendPing("after");
        await StandIn.Until(() => pings.Contains("after"), "the pong");
        Assert.Single((await Emitted(client))["sessionStarts"]);
    }

    [Fact]
    public async Task ConnectFailsWithoutATokenOrABackend()
    {
        // An unregistered client throws InvalidOperationException and moves to ReconnectFailed.
        var client = _standIn.Builder().Build();
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.ConnectAsync(null, null));
        Assert.Equal(NetworkStatus.ReconnectFailed, client.Status);

        // A second fixture whose server is disposed after registration. The connect failure
        // arrives through the error callback as GENERIC instead of as an exception.
        var gone = new StandIn { Server = await StandInServer.StartAsync() };
        client = await gone.Registered(gone.Builder().WithWebSocketSettings(Quick));
        await gone.Server.DisposeAsync();
        ErrorResponse error = null;
        await client.ConnectAsync(null, (_, e) => error = e);
        Assert.Equal((int)ServiceErrorCode.GENERIC, error.FirstError.code);
        Assert.Equal(NetworkStatus.ReconnectFailed, client.Status);
    }

    [Fact]
    public async Task DisconnectAndDisposeCloseTheSession()
    {
        var (client, _) = await Connected();
        await client.DisconnectAsync();
        Assert.Equal(NetworkStatus.Closed, client.Status);
        // A plain disconnect leaves a SendDisconnect entry in the event dump.
        Assert.Contains(Events(client), e => e.EndsWith("[Wrapper::SendDisconnect]"));

        var (other, _) = await Connected();
        other.Dispose();
        Assert.Equal(NetworkStatus.Closed, other.Status);
        Assert.False(other.IsConnected);
        // Disposing a client that never connected must not throw.
        _standIn.Builder().Build().Dispose();
    }

    [Fact]
    public async Task PingComesBackAndServerTimeArrivesOnce()
    {
        var log = new ErrorLog();
        var client = (Client)await _standIn.Registered(_standIn.Builder().WithLogger(log));
        var available = 0;
        // Counts how many times the server time becomes available; it is expected exactly once.
        client.serverTimeAvailable = () => available++;
        await Connect(client);
        var pings = Pings(client);
        // A heartbeat frame whose JSON body is cut off after the opening brace. The client must
        // not log an Exception handling socket data error and must keep answering pings.
        await _standIn.Control("frame", new { account = client.AccountId, frame = "MESSAGE\npay:HeartbeatPayload\ncontent-type:application/json\n\n{" });
        client.SendPing("hello");
        await StandIn.Until(() => pings.Contains("hello"), "the pong");
        Assert.DoesNotContain(log.Errors, e => e.StartsWith("Exception handling socket data"));
        // DumpState on a client that never connected is expected not to throw.
        new WebsocketClient(new Uri("ws://127.0.0.1:9"), new WebsocketPersistent(true), null, log).DumpState();
        await StandIn.Until(() => client.CurrentServerTime != null, "server time");
        Assert.InRange(client.CurrentServerTime.Value, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
        Assert.Equal(1, available);
    }

    [Fact]
    public async Task PushedMessagesReachTheirHandlers()
    {
        var (client, _) = await Connected();
        var got = new ConcurrentDictionary<string, object>();
        // Errors are keyed by their code, so the pushed error and the unknown-payload reply stay
        // separate.
        client.OnGlobalMessage = (_, m) => got["global"] = m;
        client.OnErrorMessage = (_, m) => got["error " + m.errorCode] = m;
        client.OnConfigDocNotification = (_, m) => got["config"] = m;
        client.OnQueryMessage = (_, m) => got["query"] = m;
        client.OnSessionUpdate = (_, m) => got["session"] = m;

        await _standIn.Control("push", new { account = client.AccountId, pay = "GlobalMessage", body = new { messageType = "news", payload = "hi" } });
        await _standIn.Control("push", new { account = client.AccountId, pay = "ErrorMessage", body = new { txid = 4, errorCode = 16100, message = "no" } });
        await _standIn.Control("push", new { account = client.AccountId, pay = "ConfigDocNotification", body = new { docs = new[] { new { ConfigDocId = "doc", ContentHash = "h1", PublishedAt = 5 } } } });
        await _standIn.Control("push", new { account = client.AccountId, pay = "QueryMessage", body = new { queryId = "q", message = new byte[] { 1 }, collections = new[] { new { id = "c", name = "n", items = new[] { new { hi = 1, lo = 2, count = 3 } }, version = 2 } } } });
        // New claims reach OnSessionUpdate with the token the client now holds, along with the new
        // screen name.
        await _standIn.Control("claims", new { account = client.AccountId, sn = "Pushed" });
        // A command with an unknown payload name. The reply, an ErrorMessage with InvalidInput
        // that names it, is the sixth entry after global, error 16100, config, query and session.
        client._ws.SendCommand(new Command<PingPayload>("NoSuchPayload"), new PingPayload("x"));
        await StandIn.Until(() => got.Count == 6, "six messages");

        Assert.Equal(("news", "hi"), (((GlobalMessage)got["global"]).messageType, ((GlobalMessage)got["global"]).payload));
        Assert.Equal((4L, "no"), (((ErrorMessage)got["error 16100"]).txid, ((ErrorMessage)got["error 16100"]).message));
        Assert.Contains("NoSuchPayload", ((ErrorMessage)got["error " + ErrorCodes.InvalidInput]).message);
        // The config notification's ToString joins the document id and content hash with a colon.
        Assert.Equal("doc:h1", got["config"].ToString());
        var query = (ClientNetworking.Models.Query.QueryMessage)got["query"];
        Assert.Equal(("q", 1, 3), (query.queryId, query.message.Single(), query.collections.Single().items.Single().count));
        Assert.Equal(((SessionUpdatePayload)got["session"]).Token, client.StudioAccessToken.AccessToken);
        Assert.Equal("Pushed", client.StudioAccessToken.ScreenName);
    }

    [Fact]
    public async Task RemoteClosesThatEndTheSessionAreReportedAndNotRetried()
    {
        var (client, _) = await Connected();
        var reasons = new ConcurrentQueue<DisconnectRationale>();
        client.OnDisconnect = reasons.Enqueue;
        // Close codes 4003, 4004 and 1008 map in order to BadAuth, BootedByAdmin and
        // PolicyViolation. Each close leaves the client Closed, so it reconnects before the next
        // code.
        foreach (var code in new[] { 4003, 4004, 1008 })
        {
            if (!client.IsConnected) await Connect(client);
            await _standIn.Control("close", new { account = client.AccountId, code });
            await StandIn.Until(() => client.Status == NetworkStatus.Closed, "closed after " + code);
        }
        // Two clients log in as the same account. first connects before second, so first is closed
        // with LoggedInOnMultipleClients and second stays connected.
        var second = _standIn.Builder().Build();
        await StandIn.Ok<ClientNetworking.Models.Account.TokenResponse>((s, f) => second.LoginAsync("twice", "PJWT", s, f));
        var first = _standIn.Builder().Build();
        await StandIn.Ok<ClientNetworking.Models.Account.TokenResponse>((s, f) => first.LoginAsync("twice", "PJWT", s, f));
        first.OnDisconnect = reasons.Enqueue;
        await Connect(first);
        await Connect(second);
        await StandIn.Until(() => reasons.Count == 4, "the double login");

        Assert.Equal(new[] { DisconnectRationale.BadAuth, DisconnectRationale.BootedByAdmin, DisconnectRationale.PolicyViolation, DisconnectRationale.LoggedInOnMultipleClients }, reasons);
        // The wait shows that neither closed client retries.
        await Task.Delay(1500);
        Assert.Equal((NetworkStatus.Closed, NetworkStatus.Closed, DisconnectRationale.LoggedInOnMultipleClients), (client.Status, first.Status, first.ClosedReason));
        Assert.True(second.IsConnected);
    }

    [Fact]
    public async Task AfterAPlainCloseTheClientReconnectsAndSendsWhatWasNotReceipted()
    {
        var (client, statuses) = await Connected();
        var pings = Pings(client);
        // Holding receipts lets the ping's pong arrive while the ping itself stays unreceipted.
        await _standIn.Control("receipts", new { account = client.AccountId, hold = true });
        client.SendPing("unreceipted");
        await StandIn.Until(() => pings.Contains("unreceipted"), "the first pong");
        await _standIn.Control("receipts", new { account = client.AccountId, hold = false });
        var delayed = 0;
        // The hook runs once before the next reconnect and sends a ping while the client is away,
        // so that ping must be queued.
        client._Debug_DelayNextReconnect(() => { delayed++; client.SendPing("while away"); });

        // Code 1011 is a plain close. The client reconnects, resends the unreceipted ping, giving
        // a second pong, and sends the queued one.
        await _standIn.Control("close", new { account = client.AccountId, code = 1011 });
        await StandIn.Until(() => pings.Contains("while away") && pings.Count(p => p == "unreceipted") == 2, "the resent pings");
        Assert.Equal(new[] { NetworkStatus.Reconnecting, NetworkStatus.Connected, NetworkStatus.Reconnecting, NetworkStatus.Connected }, statuses);
        Assert.Equal(1, delayed);

        // A test client shows the same resend after ForceReconnectAsync.
        var test = _standIn.Builder().BuildTestClient();
        await StandIn.Ok<ClientNetworking.Models.Account.TokenResponse>((s, f) => test.RegisterAsync(s, f));
        await Connect(test);
        var testPings = Pings(test);
        await _standIn.Control("receipts", new { account = test.AccountId, hold = true });
        test.SendPing("forced");
        await StandIn.Until(() => testPings.Contains("forced"), "the forced pong");
        await _standIn.Control("receipts", new { account = test.AccountId, hold = false });
        await test.ForceReconnectAsync(50);
        await StandIn.Until(() => testPings.Count == 2, "the resent forced ping");
        Assert.True(test.IsConnected);
    }

    [Fact]
    public async Task ReceiptsDisposeTheHeadIgnoreOlderOnesAndResendUpToOnePastTheHead()
    {
        var (client, _) = await Connected();
        var pings = Pings(client);
        // Pulls the seq numbers out of dump entries where pattern is followed by seq<N>.
        int[] Seqs(string pattern) => Events(client).Select(e => Regex.Match(e, pattern + @" seq<(\d+)>")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        await StandIn.Until(() => Events(client).Any(e => e.EndsWith("[Wrapper::SendHeartbeat]")), "the first heartbeat");
        client.SendPing("all sent before are receipted once this is");
        // Waits until the highest sent seq is disposed, which leaves the send queue empty before
        // receipts are held.
        await StandIn.Until(() => Seqs(@"\[dispose\]").Contains(Seqs(@"SendCommand\]").Max()), "an empty queue");
        await _standIn.Control("receipts", new { account = client.AccountId, hold = true });
        client.SendPing("a");
        client.SendPing("b");
        // The count of three includes the earlier ping's pong.
        await StandIn.Until(() => pings.Count == 3, "two pongs");
        var seqs = Seqs(@"SendCommand\]").Take(2).Reverse().ToArray();

        // Writes a raw RECEIPT frame for one seq.
        Task Receipt(int id) => _standIn.Control("frame", new { account = client.AccountId, frame = $"RECEIPT\nreceipt-id:{id}\n\n" });
        // A receipt for seqs[1] alone makes the client resend both held pings, which brings two
        // more pongs.
        await Receipt(seqs[1]);
        await StandIn.Until(() => pings.Count == 5, "both pings resent");
        // The receipt for seqs[0] disposes it, the repeat is logged as a double receipt, and then
        // seqs[1] is disposed. Only the two resends are expected.
        await Receipt(seqs[0]);
        await Receipt(seqs[0]);
        await Receipt(seqs[1]);
        await StandIn.Until(() => Events(client).Any(e => e.Contains($"[dispose] seq<{seqs[1]}>")), "the second dispose");

        var events = Events(client);
        Assert.Contains(events, e => e.Contains($"[dispose] seq<{seqs[0]}>"));
        Assert.Contains(events, e => e.Contains("double receipt"));
        Assert.Equal(2, events.Count(e => e.Contains("[resend]")));
    }

    [Fact]
    public async Task ExpiredTokenFailsTheNextCallOnceServerTimeIsKnown()
    {
        var client = _standIn.Builder().WithWebSocketSettings(Quick).BuildTestClient();
        await StandIn.Ok<ClientNetworking.Models.Account.TokenResponse>((s, f) => client.RegisterAsync(s, f));
        await Connect(client);
        // The test waits for server time because an expired token is detected only once server
        // time is known.
        await StandIn.Until(() => client.CurrentServerTime != null, "server time");

        await client.ExpireToken();
        var failure = await StandIn.Fails(f => client.GetWalletAsync(null, f));
        Assert.Equal(((int)ServiceErrorCode.REFRESH_REQUIRED, "credentials have expired"), (failure.error.FirstError.code, failure.error.FirstError.message));
        // While the token is expired, reconnecting throws; registering again lets the reconnect
        // succeed.
        await Assert.ThrowsAnyAsync<Exception>(() => client.ForceReconnectAsync(0));
        await StandIn.Ok<ClientNetworking.Models.Account.TokenResponse>((s, f) => client.RegisterAsync(s, f));
        await client.ForceReconnectAsync(0);
        Assert.True(client.IsConnected);
    }

    [Fact]
    public async Task RefreshWhileConnectedTellsTheSocket()
    {
        var (client, _) = await Connected();
        await StandIn.Ok<ClientNetworking.Models.Account.TokenResponse>((s, f) => client.RefreshAsync(s, f));
        // After a refresh the fixture records the new access token as a session update.
        await StandIn.Until(() => Emitted(client).Result["sessionUpdates"].Any(t => (string)t == client.StudioAccessToken.AccessToken), "the session update");
    }

    [Fact]
    public async Task InjectedEventsActAsTheirNetworkCounterparts()
    {
        var (client, statuses) = await Connected();
        // The injected heartbeat sets server time synchronously, so the check needs no wait.
        client._Debug_InjectNetworkEvent(InjectedNetworkEvent.Heartbeat);
        Assert.InRange(client.CurrentServerTime.Value, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));

        // An injected error causes a reconnect, and PlayerBooted closes the client with
        // BootedByAdmin and logs the injection.
        client._Debug_InjectNetworkEvent(InjectedNetworkEvent.Error);
        await StandIn.Until(() => statuses.Count(s => s == NetworkStatus.Connected) == 2, "the reconnect after the error");
        var reasons = new List<DisconnectRationale>();
        client.OnDisconnect = reasons.Add;
        client._Debug_InjectNetworkEvent(InjectedNetworkEvent.PlayerBooted);
        await StandIn.Until(() => client.Status == NetworkStatus.Closed, "the close");
        Assert.Equal(new[] { DisconnectRationale.BootedByAdmin }, reasons);
        Assert.Contains(Events(client), e => e.Contains("[injected event] PlayerBooted"));
    }

    [Fact]
    public async Task AnUnansweredHeartbeatReopensTheConnection()
    {
        // Short heartbeat timing with heartbeats stifled. The test polls for up to 30 s until a
        // second Reconnecting and Connected pair appears.
        var settings = new WebSocketSettings { InactivityHeartbeat = TimeSpan.FromMilliseconds(100), HeartbeatTimeout = TimeSpan.FromMilliseconds(100), StifleHeartbeat = true };
        var (_, statuses) = await Connected(_standIn.Builder().WithWebSocketSettings(settings));
        for (var i = 0; i < 60 && statuses.Count < 4; i++) await Task.Delay(500);
        Assert.Equal(new[] { NetworkStatus.Reconnecting, NetworkStatus.Connected, NetworkStatus.Reconnecting, NetworkStatus.Connected }, statuses);
    }

    [Fact]
    public async Task JsonCarriesPingsAndPushedMessages()
    {
        var (client, _) = await Connected(_standIn.Builder(SerializationFormat.JSON));
        var pings = Pings(client);
        GlobalMessage global = null;
        client.OnGlobalMessage = (_, m) => global = m;
        client.SendPing("json ping");
        await StandIn.Until(() => pings.Contains("json ping"), "the JSON pong");
        await _standIn.Control("push", new { account = client.AccountId, pay = "GlobalMessage", body = new { messageType = "json", payload = "pushed" } });
        await StandIn.Until(() => global != null, "the JSON global message");
        Assert.Equal("pushed", global.payload);
        // The frame is sent split, with an empty last fragment, and must still be reassembled into
        // payload split.
        await _standIn.Control("frame", new { account = client.AccountId, split = true, frame = "MESSAGE\npay:GlobalMessage\ncontent-type:application/json\n\n{\"payload\":\"split\"}" });
        await StandIn.Until(() => global.payload == "split", "the message whose last fragment is empty");
    }

    [Fact]
    public async Task TheExampleRunsToItsEnd()
    {
        // The example program, given the fixture's URL, must return 0.
        Assert.Equal(0, await Example.Program.Main(new[] { _standIn.Url }));
    }
}
