// Stand-in of the game's backend (not the real service): one small rule per endpoint, state kept in
// memory per account, fixed things read from standin-data.json. For the library's tests and example.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models;
using Google.FlatBuffers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInBackend
{
    public sealed partial class StandInServer : IAsyncDisposable
    {
        private const string App = "stand-in";
        private readonly WebApplication _app;
        private readonly Dictionary<string, (bool auth, Func<Call, object> handle)> _routes = new();
        private readonly object _sync = new();
        private readonly Dictionary<string, Account> _accounts = new();
        private readonly Dictionary<string, (Account account, string psn, long exp)> _tokens = new();
        private readonly Data _data;
        private int _unavailable;
        private long _nextId;

        public string BaseUrl { get; private set; }

        private StandInServer(string url)
        {
            _data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "standin-data.json")));
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            _app = builder.Build();
            _app.UseWebSockets();
            _app.Run(HandleAsync);
            AddAccountRoutes();
            AddSocketRules();
            AddServiceRoutes();
            AddFriendAndGameRoutes();
        }

        /// <summary>Starts on the given URL (port 0 takes a free port) and returns once it listens.</summary>
        public static async Task<StandInServer> StartAsync(string url = "http://127.0.0.1:0")
        {
            var server = new StandInServer(url);
            await server._app.StartAsync();
            server.BaseUrl = server._app.Urls.First();
            return server;
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync() => await _app.DisposeAsync();

        private void Route(string path, Func<Call, object> handle, bool auth = true) => _routes[path] = (auth, handle);

        private string NextId(string prefix) => prefix + "-" + (++_nextId);

        internal class Fail : Exception
        {
            public readonly int Status;
            public readonly int Code;

            public Fail(int status, int code, string message) : base(message)
            {
                Status = status;
                Code = code;
            }
        }

        internal class Call
        {
            public HttpContext Http;
            public bool Json;
            public byte[] Body;
            public Account Account;
            public string Psn;

            public T Read<T>() => Json
                ? JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Body))
                : (T)Wire.Read(typeof(T), new ByteBuffer(Body));
        }

        private async Task HandleAsync(HttpContext http)
        {
            var path = http.Request.Path.Value.Trim('/');
            if (path == "ws")
            {
                await AcceptSocketAsync(http);
                return;
            }
            var json = IsJson(http.Request.Headers.Accept.ToString()) || IsJson(http.Request.ContentType);
            var body = new MemoryStream();
            await http.Request.Body.CopyToAsync(body);
            if (path.StartsWith("stand-in/"))
            {
                byte[] result;
                lock (_sync) result = Encode(true, Control(path.Substring(9), JObject.Parse(body.Length == 0 ? "{}" : Encoding.UTF8.GetString(body.ToArray()))));
                await WriteAsync(http, 200, true, result);
                return;
            }
            byte[] reply;
            var status = 200;
            try
            {
                lock (_sync)
                {
                    if (_unavailable > 0)
                    {
                        _unavailable--;
                        throw new Fail(503, ErrorCodes.RetryRequest, "stand-in answers 503 as told");
                    }
                    if (!_routes.TryGetValue(path, out var route)) throw new Fail(404, ErrorCodes.ResourceNotFound, "no endpoint " + path);
                    var call = new Call { Http = http, Json = IsJson(http.Request.ContentType), Body = body.ToArray() };
                    if (route.auth) Authorize(call);
                    reply = Encode(json, route.handle(call));
                    if (call.Account?.PendingToken != null)
                    {
                        http.Response.Headers["X-JWT-UPDATE"] = call.Account.PendingToken;
                        call.Account.PendingToken = null;
                    }
                }
            }
            catch (Fail f)
            {
                status = f.Status;
                reply = Encode(json, new ErrorResponse(f.Code, f.Message));
            }
            await WriteAsync(http, status, json, reply);
        }

        private static bool IsJson(string mediaType) => mediaType != null && mediaType.StartsWith("application/json");

        /// <summary>Encodes a reply while the state it may share is still locked; null stays null (an empty 200).</summary>
        private static byte[] Encode(bool json, object reply) =>
            reply == null ? null : json ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)) : Wire.Write(reply);

        private static async Task WriteAsync(HttpContext http, int status, bool json, byte[] reply)
        {
            http.Response.StatusCode = status;
            if (reply == null) return;
            http.Response.ContentType = json ? "application/json" : "application/octet-stream";
            await http.Response.Body.WriteAsync(reply);
        }

        private void Authorize(Call call)
        {
            var header = call.Http.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ") ? header.Substring(7) : null;
            if (token == null) throw new Fail(401, ErrorCodes.MissingCredentials, "no bearer token");
            call.Account = AccountOf(token, out call.Psn) ?? throw new Fail(401, ErrorCodes.CredentialsInvalidated, "unknown or expired token");
        }

        private Account AccountOf(string token, out string psn)
        {
            psn = null;
            if (!_tokens.TryGetValue(token, out var entry) || entry.exp <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            psn = entry.psn;
            return entry.account;
        }

        private string Mint(Account account, string psn, long exp)
        {
            var claims = new Dictionary<string, string>
            {
                ["sub"] = account.Id, ["iid"] = account.InstallationId, ["did"] = account.DeviceId, ["psn"] = psn,
                ["app"] = App, ["cv"] = account.ClientVersion, ["sn"] = account.ScreenName, ["dat"] = account.Dat, ["tof"] = account.Tof,
                ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), ["exp"] = exp.ToString(), ["jti"] = NextId("jwt"),
            };
            var payload = JsonConvert.SerializeObject(claims.Where(c => c.Value != null).ToDictionary(c => c.Key, c => c.Value));
            var token = Base64Url("{\"alg\":\"none\"}") + "." + Base64Url(payload) + ".";
            _tokens[token] = (account, psn, exp);
            return token;
        }

        private string Mint(Account account, string psn) => Mint(account, psn, DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds());

        private static string Base64Url(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private Account NewAccount(string installationId, string deviceId, string clientVersion)
        {
            var account = new Account { Id = NextId("account"), InstallationId = installationId, DeviceId = deviceId, ClientVersion = clientVersion };
            account.ScreenName = "Player " + account.Id;
            _accounts[account.Id] = account;
            return account;
        }

        private Account Named(JObject body) =>
            _accounts.TryGetValue((string)body["account"] ?? "", out var account) ? account : throw new ArgumentException("unknown account");

        /// <summary>Test and run controls under /stand-in/; the body is JSON and names the account.</summary>
        private object Control(string name, JObject body)
        {
            switch (name)
            {
                case "unavailable":
                    _unavailable = (int)body["count"];
                    return new { };
                case "claims":
                    var account = Named(body);
                    if (body.ContainsKey("sn")) account.ScreenName = (string)body["sn"];
                    if (body.ContainsKey("dat")) account.Dat = (string)body["dat"];
                    if (body.ContainsKey("tof")) account.Tof = (string)body["tof"];
                    account.PendingToken = Mint(account, account.Psn);
                    PushToSocket(account, new ClientNetworking.Models.Account.SessionUpdatePayload(account.PendingToken));
                    return new { };
                case "emitted":
                    account = Named(body);
                    return new { metrics = account.Metrics, sessionStarts = account.SessionStarts, sessionUpdates = account.SessionUpdates };
                default:
                    return ServiceControl(name, body);
            }
        }
    }
}
