/*
 * Exercises the client's account flows against the shared StandIn fixture: registration, login and
 * auth-token linking, token refresh, calls made without a token, claim-change handlers, route
 * lookup, metric emission and retries after unavailable answers, first in the default format and
 * then in JSON. Most tests either build a new client with _standIn.Builder() or take an already
 * registered one from Registered(). They run the call through StandIn.Ok or StandIn.Fails, which
 * hand it its success and failure callbacks, and then inspect the client's state. Control sends
 * named commands such as claims, emitted and unavailable to the server, either to shape its coming
 * answers or to read back what it received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models.Account;
using Newtonsoft.Json.Linq;
using StandInBackend;
using Xunit;

/// <summary>
/// IClassFixture makes xUnit create one StandIn and pass that same instance to the constructor of
/// every test in this class.
/// </summary>
public class AccountTests : IClassFixture<StandIn>
{
    private readonly StandIn _standIn;

    public AccountTests(StandIn standIn) => _standIn = standIn;

    [Fact]
    public async Task RegisterGivesATokenThatTheClientFollows()
    {
        var client = _standIn.Builder().WithInstallationId("install-1").Build();
        // The token handed to the success callback must be the one the client now keeps as
        // StudioAccessToken.
        var token = await StandIn.Ok<TokenResponse>((s, f) => client.RegisterAsync(s, f));

        Assert.Equal(token.AccessToken, client.StudioAccessToken.AccessToken);
        Assert.StartsWith("account-", client.AccountId);
        Assert.Equal("stand-in", client.App);
        Assert.Equal("install-1", client.ClientId);
        Assert.StartsWith("session-", client.PlatformSessionId);
        Assert.Equal(TimeSpan.Zero, client.TimeTravelOffset);

        // A second client with the same installation ID must land on the same account but get a
        // new platform session.
        var again = _standIn.Builder().WithInstallationId("install-1").Build();
        await StandIn.Ok<TokenResponse>((s, f) => again.RegisterAsync(s, f));
        Assert.Equal(client.AccountId, again.AccountId);
        Assert.NotEqual(client.PlatformSessionId, again.PlatformSessionId);
    }

    [Fact]
    public async Task LoginAndAuthLinkAuthTokensToAccounts()
    {
        var first = _standIn.Builder().Build();
        // GetAwaiter().GetResult() rethrows the original exception instead of an
        // AggregateException, so Assert.Throws sees ServiceErrorException itself; the client never
        // registered, so the error is NO_CREDENTIALS.
        var noToken = Assert.Throws<ServiceErrorException>(() => first.AuthAsync("auth-x", AuthType.Ptcs2).GetAwaiter().GetResult());
        Assert.Equal((int)ServiceErrorCode.NO_CREDENTIALS, noToken.ErrorResponse.FirstError.code);

        // The first login with auth-1 creates an account, and a second client logging in with the
        // same token must reach that same account.
        await StandIn.Ok<TokenResponse>((s, f) => first.LoginAsync("auth-1", AuthType.Ptcs2, s, f));
        var second = _standIn.Builder().Build();
        await StandIn.Ok<TokenResponse>((s, f) => second.LoginAsync("auth-1", AuthType.Ptcs2, s, f));
        Assert.Equal(first.AccountId, second.AccountId);

        // A whitespace-only auth token is refused as BAD_INPUT; null stands for the success
        // callback because only the failure matters here.
        var blank = await StandIn.Fails(f => first.AuthAsync(" ", AuthType.Ptcs1, null, f));
        Assert.Equal((int)ServiceErrorCode.BAD_INPUT, blank.error.FirstError.code);

        var other = await _standIn.Registered();
        var session = other.PlatformSessionId;
        // Linking auth-2 to an account that is already registered keeps its platform session, and
        // a later login with auth-2 must find that account.
        await StandIn.Ok<TokenResponse>((s, f) => other.AuthAsync("auth-2", AuthType.Ptcs3, s, f));
        Assert.Equal(session, other.PlatformSessionId);
        var relogin = _standIn.Builder().Build();
        await StandIn.Ok<TokenResponse>((s, f) => relogin.LoginAsync("auth-2", AuthType.Ptcs3, s, f));
        Assert.Equal(other.AccountId, relogin.AccountId);

        // auth-1 is already linked to first's account, so linking it to other answers 409 with
        // AccountAuthenticationFailed.
        var taken = await StandIn.Fails(f => other.AuthAsync("auth-1", AuthType.Ptcs2, null, f));
        Assert.Equal((409, ErrorCodes.AccountAuthenticationFailed), (taken.status, taken.error.FirstError.code));
    }

    [Fact]
    public async Task RefreshGivesANewTokenForTheSameAccountAndSession()
    {
        var client = await _standIn.Registered();
        // The values are captured before the refresh because the client overwrites its token in
        // place.
        var (account, session, token) = (client.AccountId, client.PlatformSessionId, client.StudioAccessToken.AccessToken);

        var refreshed = await StandIn.Ok<TokenResponse>((s, f) => client.RefreshAsync(s, f));

        Assert.NotEqual(token, refreshed.AccessToken);
        Assert.Equal((account, session), (client.AccountId, client.PlatformSessionId));
    }

    [Fact]
    public async Task ACallWithoutATokenFailsBeforeAnyRequest()
    {
        // The client has an access key and a stage but never registers, so it holds no token at
        // all.
        var client = new ClientBuilder().WithAccessKey("key").WithStage(new StandInStage("http://127.0.0.1:9")).Build();

        // The failure must read 401 with NO_CREDENTIALS; per the test name, no request is sent to
        // reach it.
        var failure = await StandIn.Fails(f => client.GetWalletAsync(null, f));
        Assert.Equal(((int)System.Net.HttpStatusCode.Unauthorized, (int)ServiceErrorCode.NO_CREDENTIALS), (failure.status, failure.error.FirstError.code));
        // With no failure callback, the same condition comes out of RefreshAsync as a thrown
        // ServiceErrorException.
        await Assert.ThrowsAsync<ServiceErrorException>(() => client.RefreshAsync());
    }

    [Fact]
    public async Task ClaimChangesReachTheirHandlersThroughTheUpdateHeader()
    {
        var client = await _standIn.Registered();
        var seen = new List<string>();
        client.OnScreenNameChange = (_, name) => seen.Add("sn " + name);
        client.OnRoleAdded = (_, flag) => seen.Add("+" + flag);
        client.OnRoleRemoved = (_, flag) => seen.Add("-" + flag);
        client.OnDisciplineAdded = (_, flag) => seen.Add("+" + flag);
        client.OnDisciplineRemoved = (_, flag) => seen.Add("-" + flag);
        client.OnTimeOffsetChange = (_, offset) => seen.Add("tof " + offset.TotalSeconds);

        // Clears the log, sets the account's next claims on the server, then makes one metrics
        // call so that a response can carry the changed claims back to the handlers.
        async Task Claims(object claims)
        {
            seen.Clear();
            await _standIn.Control("claims", claims);
            client.IncrementMetric("probe", "1");
            await client.EmitMetrics();
        }

        // Only the screen name and time offset handlers fire here; RPL in dat adds no entry to the
        // log.
        await Claims(new { account = client.AccountId, sn = "Renamed", dat = "RPL", tof = "30" });
        // The log is sorted ordinally so that the check does not depend on the order in which the
        // handlers run.
        Assert.Equal(new[] { "sn Renamed", "tof 30" }, seen.OrderBy(s => s, StringComparer.Ordinal));
        // Adding RAD and DBG to RPL fires one added handler for each, and the log shows them under
        // their long flag names.
        await Claims(new { account = client.AccountId, dat = "RPL,RAD,DBG" });
        Assert.Equal(new[] { "+DisciplineBanGlobal", "+RoleAdmin" }, seen.OrderBy(s => s, StringComparer.Ordinal));
        // Going from RPL,RAD,DBG to RPL,DMS reports one addition and two removals, which is the
        // difference from the previous dat.
        await Claims(new { account = client.AccountId, dat = "RPL,DMS" });
        Assert.Equal(new[] { "+DisciplineMuteSoft", "-DisciplineBanGlobal", "-RoleAdmin" }, seen.OrderBy(s => s, StringComparer.Ordinal));
        // The 30-second offset set by the first claims is still held after the later claim
        // changes.
        Assert.Equal(TimeSpan.FromSeconds(30), client.TimeTravelOffset);
    }

    [Fact]
    public async Task TheFirstCallQueriesTheRouteWithTheServiceGroup()
    {
        var client = _standIn.Builder().Build();
        // CurrentRegion stays null until the first call resolves the route.
        Assert.Null(client.CurrentRegion);
        await StandIn.Ok<TokenResponse>((s, f) => client.RegisterAsync(s, f));
        Assert.Equal(("stand-in-region", "default"), (client.CurrentRegion, client.ServiceGroup));

        // WithServiceGroupOverride replaces the default group with blue.
        var grouped = await _standIn.Registered(_standIn.Builder().WithServiceGroupOverride("blue"));
        Assert.Equal("blue", grouped.ServiceGroup);
    }

    [Fact]
    public async Task MetricsReachTheStandInWithTheGameIdAndComeBackAfterAFailedEmit()
    {
        var client = await _standIn.Registered();
        client.CurrentGameId = () => "game-7";
        client.IncrementMetric("first", "a");
        client.IncrementMetric("second", "b");
        // Both increments go out in one emitted batch, tagged with the game ID that CurrentGameId
        // returns at emit time.
        await client.EmitMetrics();

        var metrics = (JArray)(await _standIn.Control("emitted", new { account = client.AccountId }))["metrics"];
        Assert.Equal("game-7", (string)metrics.Single()["gameId"]);
        Assert.Equal(new[] { "first:a", "second:b" }, metrics.Single()["metrics"].Select(m => m["name"] + ":" + m["info"]));

        // Three refused answers are more than the client retries, as the retry test below shows,
        // so the first emit fails; the second emit resends "third" and adds a net.api.http.failure
        // entry.
        await _standIn.Control("unavailable", new { count = 3 });
        client.IncrementMetric("third", "c");
        await client.EmitMetrics();
        await client.EmitMetrics();
        metrics = (JArray)(await _standIn.Control("emitted", new { account = client.AccountId }))["metrics"];
        Assert.Equal(new[] { "third", "net.api.http.failure" }, metrics.Last()["metrics"].Select(m => (string)m["name"]));
    }

    [Fact]
    public async Task UnavailableAnswersAreRetriedUpToTheLimit()
    {
        // Starts a separate server so that the unavailable counts set here stay off the shared
        // fixture; await using disposes it when the test ends.
        await using var standIn = await StandInServer.StartAsync();
        var fixture = new StandIn { Server = standIn };
        var client = await fixture.Registered();
        var thrown = await Assert.ThrowsAsync<ServiceErrorException>(() => client.GetConfigDocumentAsync("no-such-doc", null));
        Assert.Equal((System.Net.HttpStatusCode.NotFound, ErrorCodes.ConfigDocumentNotFound), (thrown.StatusCode, thrown.ErrorResponse.FirstError.code));
        var handled = 0;
        // The failure callback runs once for the 404, and the exception it throws comes out of the
        // call.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetConfigDocumentAsync("no-such-doc", null, null, (_, _, _) => { handled++; throw new InvalidOperationException(); }));
        Assert.Equal(1, handled);

        // Two refused answers are still within the retry limit, so the refresh succeeds; three are
        // not, and the caller gets 503 with RetryRequest.
        await fixture.Control("unavailable", new { count = 2 });
        await StandIn.Ok<TokenResponse>((s, f) => client.RefreshAsync(s, f));

        await fixture.Control("unavailable", new { count = 3 });
        var failure = await StandIn.Fails(f => client.RefreshAsync(null, f));
        Assert.Equal((503, ErrorCodes.RetryRequest), (failure.status, failure.error.FirstError.code));
    }

    [Fact]
    public async Task JsonCarriesAccountCallsAndMetrics()
    {
        // Repeats register, login, route lookup and metrics with JSON serialization, using its own
        // installation ID and auth token.
        var client = _standIn.Builder(SerializationFormat.JSON).WithInstallationId("json-install").Build();
        await StandIn.Ok<TokenResponse>((s, f) => client.RegisterAsync(s, f));
        await StandIn.Ok<TokenResponse>((s, f) => client.LoginAsync("json-auth", AuthType.Ptcs1, s, f));
        Assert.Equal("stand-in-region", client.CurrentRegion);

        client.CurrentGameId = () => "json-game";
        client.IncrementMetric("json", "metric");
        await client.EmitMetrics();
        var metrics = (await _standIn.Control("emitted", new { account = client.AccountId }))["metrics"];
        Assert.Equal(("json-game", "json"), ((string)metrics[0]["gameId"], (string)metrics[0]["metrics"][0]["name"]));
    }
}
