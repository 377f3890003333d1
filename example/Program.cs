// Shows the library the way a game uses it, against the stand-in backend whose URL is the one argument.
using System;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models.Account;
using StandInBackend;

namespace Example;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var client = new ClientBuilder()
            .WithAccessKey("example-access-key")
            .WithClientVersion("1.2.3")
            .WithDeviceInfo("example-device", DeviceType.Windows, "Linux")
            .WithStage(new StandInStage(args.Length > 0 ? args[0] : "http://127.0.0.1:5080"))
            .WithLogger(new Quiet())
            .Build();
        // One error handler is shared by the three account and wallet calls below. It throws an
        // exception that carries the numeric HTTP status and the error text.
        ErrorHandler fail = (_, response, error) => throw new Exception($"{(int)response.StatusCode}: {error}");

        // Each call is awaited before the next one starts. This order means login and the wallet
        // read run only after registration has finished.
        await client.RegisterAsync((_, __) => Console.WriteLine("Registered account " + client.AccountId), fail);
        await client.LoginAsync("example-auth-token", AuthType.Ptcs2, (_, __) => Console.WriteLine("Logged in as " + client.AccountId), fail);
        await client.GetWalletAsync((_, wallet) => Console.WriteLine($"Wallet holds {wallet.currencyStacks.Count} currencies"), fail);

        // The ping handler completes this, so the reply to SendPing can be awaited. TrySetResult,
        // unlike SetResult, does not throw if a second ping arrives after the first.
        var pong = new TaskCompletionSource<string>();
        client.OnPing = (_, ping) => pong.TrySetResult(ping.message);
        await client.ConnectAsync(_ => Console.WriteLine("Connected: " + client.IsConnected), (_, error) => throw new Exception(error.ToString()));
        client.SendPing("hello");
        // WaitAsync throws a TimeoutException if no ping arrives within ten seconds, so the
        // example cannot wait forever.
        Console.WriteLine("Pong: " + await pong.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        await client.DisconnectAsync();
        Console.WriteLine("Disconnected: " + client.Status);
        return 0;
    }

    /// <summary>
    /// This logger drops ordinary messages and writes only errors to standard error.
    /// </summary>
    private class Quiet : IClientLogger
    {
        public void Log(string message) { }
        public void Error(string message) => Console.Error.WriteLine(message);
    }
}
