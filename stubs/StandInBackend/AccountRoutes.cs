// Stand-in backend: token, routing and metrics endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using ClientNetworking;
using ClientNetworking.Models.Account;
using ClientNetworking.Models.Routing;
using ClientNetworking.Models.User;

namespace StandInBackend
{
    public sealed partial class StandInServer
    {
        private readonly Dictionary<string, Account> _links = new();

        private void AddAccountRoutes()
        {
            const string token = "account/v1/external/token/";
            Route(token + "register", call =>
            {
                var request = call.Read<RegisterRequest>();
                var account = _accounts.Values.FirstOrDefault(a => a.InstallationId == request.ClientId)
                    ?? NewAccount(request.ClientId, request.DeviceId, request.ClientVersion);
                return NewSession(account);
            }, auth: false);
            Route(token + "login", call =>
            {
                var request = call.Read<LoginRequest>();
                var link = request.AuthType + ":" + request.AuthToken;
                if (!_links.TryGetValue(link, out var account))
                {
                    _links[link] = account = NewAccount(NextId("installation"), request.DeviceId, request.ClientVersion);
                }
                return NewSession(account);
            }, auth: false);
            Route(token + "auth", call =>
            {
                var request = call.Read<AuthRequest>();
                var link = request.AuthType + ":" + request.AuthToken;
                if (_links.TryGetValue(link, out var linked) && linked != call.Account)
                {
                    throw new Fail(409, ErrorCodes.AccountAuthenticationFailed, "auth token is linked to another account");
                }
                _links[link] = call.Account;
                return Reply(call.Account, Mint(call.Account, call.Psn));
            });
            Route(token + "refresh", call => Reply(call.Account, Mint(call.Account, call.Psn)));
            Route("account/v1/external/test/token/expire", call =>
            {
                var expired = Mint(call.Account, call.Psn, DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds());
                call.Http.Response.Headers["X-JWT-UPDATE"] = expired;
                return Reply(call.Account, expired);
            });
            Route("user/v1/external/routing/route", call =>
            {
                var group = call.Http.Request.Headers["X-SERVICE-GROUP"].FirstOrDefault() ?? "default";
                return new QueryRouteResponse(call.Http.Request.Host.Host, group, BaseUrl, "ws" + BaseUrl.Substring(4) + "/ws", "stand-in-region");
            }, auth: false);
            Route("user/v1/external/metrics/emit", call =>
            {
                call.Account.Metrics.Add(call.Read<EmitMetricsRequest>());
                return null;
            });
        }

        private TokenResponse NewSession(Account account)
        {
            account.Psn = NextId("session");
            return Reply(account, Mint(account, account.Psn));
        }

        private static TokenResponse Reply(Account account, string token) => new TokenResponse(token, "data of " + account.Id);
    }
}
