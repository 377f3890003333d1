/*
 * Checks client rules that work without any particular server answer: the metrics ring buffer,
 * builder validation and the User-Agent string. It also checks which game ID tags each emitted
 * metrics batch, read back through the shared StandIn fixture.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ClientNetworking;
using Newtonsoft.Json.Linq;
using StandInBackend;
using Xunit;

public class ClientRulesTests : IClassFixture<StandIn>
{
    private readonly StandIn _standIn;

    public ClientRulesTests(StandIn standIn) => _standIn = standIn;

    [Fact]
    public void CountersBufferWrapsReportsTheOverwrittenAndRestores()
    {
        var client = (Client)_standIn.Builder().Build();
        // A buffer with capacity 3 that gets five entries keeps c, d and e; Cutoff appends an
        // overwritten entry saying 2 were lost and drains the buffer, so the next Cutoff is empty.
        var buffer = new Client.CountersBuffer(client, 3);
        Assert.Empty(buffer.Cutoff());
        foreach (var name in new[] { "a", "b", "c", "d", "e" }) buffer.Add(name, name);

        var batch = buffer.Cutoff();
        Assert.Equal(new[] { "c", "d", "e", "net.api.metrics.overwritten" }, batch.Select(c => c.name));
        Assert.Equal("2 metrics entries lost", batch.Last().info);
        Assert.Empty(buffer.Cutoff());

        // Restore puts c and d back ahead of new entries. A null name becomes
        // net.api.error.metric.nameless, and its 300-character info is cut to 256. Entries added
        // after Cutoff leave the returned array unchanged.
        buffer.Restore(batch.Take(2).ToArray());
        buffer.Add(null, new string('x', 300));
        var restored = buffer.Cutoff();
        foreach (var name in new[] { "x", "y", "z" }) buffer.Add(name, name);
        Assert.Equal(new[] { "c", "d", "net.api.error.metric.nameless" }, restored.Select(c => c.name));
        Assert.Equal(256, restored.Last().info.Length);
    }

    [Fact]
    public void ClientBuilderChecksTheAccessKeyThenTheStageThenTheInstallationId()
    {
        // Build checks the access key first and then the stage; an unknown environment name throws
        // at once, while dev maps to studio-dev.
        Assert.Equal("An AccessKey is required", Assert.Throws<InvalidOperationException>(() => new ClientBuilder().Build()).Message);
        Assert.Equal("A Stage is required", Assert.Throws<InvalidOperationException>(() => new ClientBuilder().WithAccessKey("k").Build()).Message);
        Assert.Throws<ArgumentException>(() => new ClientBuilder().WithEnvironment("nowhere"));
        var builder = new ClientBuilder().WithAccessKey("k").WithEnvironment("dev");
        Assert.StartsWith("No installation ID", Assert.Throws<Exception>(() => builder.Build(null)).Message);
        Assert.Equal("studio-dev", builder.Environment);
    }

    [Fact]
    public void UserAgentNamesTheDeviceAndTheComments()
    {
        var version = ClientSdkVersion.AssemblyVersion;
        // Without device info the agent holds only the SDK version and client/default; the null
        // device part is left out, and so is the empty comment.
        Assert.Equal($"client-sdk/{version} client/default", new ClientBuilder().UserAgentString());
        var builder = new ClientBuilder().WithDeviceInfo("id-9", null, "Linux").WithUserAgentVersion("2.0")
            .WithUserAgentComment("one").WithUserAgentComment("").WithUserAgentComment("two");
        Assert.Equal($"client-sdk/{version} (Linux; id-9) client/2.0 (one; two)", builder.UserAgentString());
    }

    [Fact]
    public async Task MetricsCarryTheLastGameOnceAfterLeavingIt()
    {
        var client = await _standIn.Registered();
        // The emitted IDs come out as g1, g1, none, g2: the emit after switching to none still
        // carries g1, the next one carries none, and g2 is reported directly.
        var games = new[] { "g1", "none", "", "g2" };
        foreach (var game in games)
        {
            client.CurrentGameId = () => game;
            client.IncrementMetric("m", game);
            await client.EmitMetrics();
        }
        var metrics = (JArray)(await _standIn.Control("emitted", new { account = client.AccountId }))["metrics"];
        Assert.Equal(new[] { "g1", "g1", "none", "g2" }, metrics.Select(m => (string)m["gameId"]));
    }
}
