using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandInBackend;
using Xunit;

/// <summary>The stand-in backend started in-process for one test class, and the helpers its tests share.</summary>
public sealed class StandIn : IAsyncLifetime
{
    /// <summary>
    /// One static client is shared by every instance and serves only the control calls.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient();
    public StandInServer Server;
    public string Url => Server.BaseUrl;

    public async Task InitializeAsync() => Server = await StandInServer.StartAsync();

    public async Task DisposeAsync() => await Server.DisposeAsync();

    /// <summary>
    /// The 10 ms retry delay and 2 retries keep failing HTTP calls from slowing tests; the emit
    /// metrics interval is 0.
    /// </summary>
    public ClientBuilder Builder(SerializationFormat format = SerializationFormat.FlatBuffers) => new ClientBuilder()
        .WithAccessKey("access-key").WithClientVersion("1.2.3").WithDeviceInfo("device-1", "WINDOWS", "Linux")
        .WithStage(new StandInStage(Url)).WithEmitMetricsIntervalSec(0).WithSerializationFormat(format)
        .WithHttpRestSettings(new HttpRestSettings { HttpRetryDelay = TimeSpan.FromMilliseconds(10), MaxHttpRetries = 2 });

    public async Task<IClient> Registered(ClientBuilder builder = null)
    {
        var client = (builder ?? Builder()).Build();
        // Registration goes through Ok, so a failed registration fails the test before the client
        // is returned.
        await Ok<ClientNetworking.Models.Account.TokenResponse>((s, f) => client.RegisterAsync(s, f));
        return client;
    }

    public async Task<JObject> Control(string name, object body)
    {
        var response = await Http.PostAsync(Url + "/stand-in/" + name, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, text);
        return JObject.Parse(text);
    }

    /// <summary>Runs a call that must succeed and returns what its success handler got.</summary>
    public static async Task<T> Ok<T>(Func<ResponseHandler<T>, ErrorHandler, Task> call)
    {
        T result = default;
        ErrorResponse error = null;
        // If the call never invokes the success handler, result keeps its default and the NotNull
        // check fails.
        await call((_, r) => result = r, (_, __, e) => error = e);
        Assert.True(error == null, error?.ToString());
        Assert.NotNull(result);
        return result;
    }

    /// <summary>Runs a call that must fail and returns the status and error its failure handler got.</summary>
    public static async Task<(int status, ErrorResponse error)> Fails(Func<ErrorHandler, Task> call)
    {
        (int, ErrorResponse) failure = (0, null);
        // The failure handler reads the status from the response it is given; if it is never
        // called, failure stays (0, null) and the assertion fails.
        await call((_, response, e) => failure = ((int)response.StatusCode, e));
        Assert.NotNull(failure.Item2);
        return failure;
    }

    public static async Task Until(Func<bool> condition, string what)
    {
        // Polls at most 400 times at 25 ms, about 10 s, then checks once more so a condition met
        // during the last delay still passes.
        for (var i = 0; i < 400 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition(), "timed out waiting for " + what);
    }
}
