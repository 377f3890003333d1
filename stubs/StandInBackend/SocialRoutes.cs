// Stand-in backend: friends, matchmaking, direct matches and games; each action that concerns another
// account sends that account's socket its notification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ClientNetworking;
using ClientNetworking.Models;
using ClientNetworking.Models.Friend;
using ClientNetworking.Models.GameServer;
using ClientNetworking.Models.Matchmaking;
using ClientNetworking.Models.Profile;

namespace StandInBackend
{
    public sealed partial class StandInServer
    {
        private const int TurnMilliseconds = 30000;
        private readonly List<(string id, Account from, Account to)> _friendRequests = new();
        private readonly List<(SocketSession session, long txid, string mmToken)> _waiting = new();
        private readonly Dictionary<string, (Account proposer, Account target)> _proposals = new();
        private readonly Dictionary<string, string> _tickets = new();
        private readonly Dictionary<string, List<Account>> _games = new();

        private void AddFriendAndGameRoutes()
        {
            const string friend = "user/v1/external/friend/";
            Route(friend + "friend-requests/send", call =>
            {
                var request = call.Read<NamedFriendAction>();
                var target = Other(request.ptcsAccountGuid);
                _friendRequests.Add((NextId("friend-request"), call.Account, target));
                PushToSocket(target, new FriendRequestReceivedNotification(call.Account.Id, call.Account.ScreenName, ProfileOf(call.Account, request.profileKeys), Signed(call.Account)));
                return new FriendOperationResponse { message = "sent" };
            });
            Route(friend + "friend-requests/all", call =>
            {
                var keys = call.Read<GetAllFriendRequestsRequest>().profileKeys;
                FriendRequestInfo Info(string id, Account other) => new FriendRequestInfo
                {
                    friendRequestId = id, friendAccountId = other.Id, friendScreenName = other.ScreenName, friendProfileData = ProfileOf(other, keys), online = other.Socket != null,
                };
                return new GetAllFriendRequestsResponse
                {
                    incomingFriendRequests = _friendRequests.Where(r => r.to == call.Account).Select(r => Info(r.id, r.from)).ToList(),
                    outgoingFriendRequests = _friendRequests.Where(r => r.from == call.Account).Select(r => Info(r.id, r.to)).ToList(),
                };
            });
            Route(friend + "friend-requests/accept", call =>
            {
                var request = call.Read<FriendAcceptedRequest>();
                var from = TakeFriendRequest(call.Account, request.ptcsAccountGuid);
                var friendship = NextId("friendship");
                from.Friends[call.Account.Id] = call.Account.Friends[from.Id] = friendship;
                PushToSocket(from, new FriendRequestAcceptedNotification(call.Account.Id, call.Account.ScreenName, ProfileOf(call.Account, request.profileKeys), Signed(call.Account)));
                return new FriendOperationResponse { message = "accepted" };
            });
            Route(friend + "friend-requests/reject", call =>
            {
                var from = TakeFriendRequest(call.Account, call.Read<FriendAction>().ptcsAccountGuid);
                PushToSocket(from, new FriendRequestRejectedNotification(call.Account.Id, call.Account.ScreenName));
                return new FriendOperationResponse { message = "rejected" };
            });
            Route(friend + "friend-requests/block", call =>
            {
                var target = Other(call.Read<FriendAction>().ptcsAccountGuid);
                call.Account.Blocked.Add(target.Id);
                _friendRequests.RemoveAll(r => (r.from == target && r.to == call.Account) || (r.from == call.Account && r.to == target));
                return new FriendOperationResponse { message = "blocked" };
            });
            Route(friend + "friendships/remove", call =>
            {
                var other = Other(call.Read<FriendAction>().ptcsAccountGuid);
                if (!call.Account.Friends.Remove(other.Id)) throw new Fail(404, ErrorCodes.FriendFriendshipNotFound, "not friends");
                other.Friends.Remove(call.Account.Id);
                PushToSocket(other, new FriendRemovedNotification(call.Account.Id, call.Account.ScreenName));
                return null;
            });
            Route(friend + "blocked", call =>
            {
                call.Read<SelfAction>();
                return new GetAllBlockedResponse
                {
                    blockedInfos = call.Account.Blocked.Select(id => new BlockedInfo { blockedAccountId = id, blockedScreenName = _accounts[id].ScreenName }).ToList(),
                };
            });
            Route(friend + "blocked/unblock", call =>
            {
                call.Account.Blocked.Remove(call.Read<FriendAction>().ptcsAccountGuid);
                return null;
            });

            Route("gameserver/v1/external/game/join", call =>
            {
                var request = call.Read<JoinGameRequest>();
                return _tickets.TryGetValue(request.ticket ?? "", out var game)
                    ? new JoinGameResponse { gameId = game }
                    : throw new Fail(404, ErrorCodes.GameServerInvalidTicket, "unknown ticket");
            });
            Route("gameserver/v1/external/service/info", call => new ServiceInfoResponse
            {
                image = "stand-in", commit = "stand-in", sdkVersion = ClientSdkVersion.AssemblyVersion, engineSource = "stand-in", engineVersion = "1", engineAssemblyVersion = "1",
                timeTravelOffset = long.Parse(call.Account.Tof ?? "0"), dependencyVersions = new Dictionary<string, string> { ["stand-in"] = "1" },
            });

            SocketRule<GetAllFriendsRequest>((s, request) => s.Send(new GetAllFriendsResponse
            {
                friendInfos = s.Account.Friends.Select(f => _accounts[f.Key]).Select(other => new FriendInfo
                {
                    friendshipId = s.Account.Friends[other.Id], friendAccountId = other.Id, friendScreenName = other.ScreenName,
                    friendProfileData = ProfileOf(other, request.profileKeys), isOnline = other.Socket != null, signedAccountId = Signed(other),
                }).ToList(),
            }));
            SocketRule<GetFriendOnlineStatusRequest>((s, request) =>
            {
                var other = _accounts.GetValueOrDefault(request.ptcsAccountGuid ?? "");
                s.Send(new FriendOnlineStatusNotification(request.ptcsAccountGuid, request.ptcsAccountGuid, other?.ScreenName, other?.Socket != null));
            });
            SocketRule<BeginMatchmaking>((s, request) =>
            {
                if (_waiting.Any(w => w.session.Account == s.Account))
                {
                    s.Send(new MatchmakingDenied(request.txid, "already matchmaking", ErrorCodes.MatchmakerEngineDeniedEntry));
                    return;
                }
                var token = NextId("mm");
                s.Send(new CancellationToken(token, ServerTime, Sign(token)));
                _waiting.Add((s, request.txid, token));
                if (_waiting.Count < 2) return;
                var ticket = NewGame(_waiting[0].session.Account, _waiting[1].session.Account);
                foreach (var w in _waiting) w.session.Send(new JoinGame(w.txid, w.mmToken, "stand-in-region", ticket));
                _waiting.Clear();
            });
            SocketRule<CancelMatchmaking>((s, request) =>
            {
                _waiting.RemoveAll(w => w.session.Account == s.Account);
                s.Send(new MatchmakingCancelled(request.txid));
            });
            SocketRule<ProposeDirectMatch>((s, request) =>
            {
                var target = _accounts.GetValueOrDefault(request.targetAccountId?.accountId ?? "");
                var token = NextId("mm");
                _proposals[token] = (s.Account, target);
                s.Send(new SignedMatchContext(token, ServerTime, request.context, Sign(token)));
                PushToSocket(target, new DirectMatchInvitation(s.Account.Id, token, ServerTime, s.Account.ClientVersion, long.Parse(s.Account.Tof ?? "0"), request.context, Sign(token)));
            });
            SocketRule<AcceptDirectMatch>((s, request) =>
            {
                if (!_proposals.Remove(request.invitation.mmToken, out var proposal))
                {
                    s.Send(new ErrorMessage(request.txid, ErrorCodes.MatchmakerInvalidDirectMatchRequest, "no such proposal"));
                    return;
                }
                var ticket = NewGame(proposal.proposer, s.Account);
                PushToSocket(proposal.proposer, new JoinGame(0, request.invitation.mmToken, "stand-in-region", ticket));
                s.Send(new JoinGame(request.txid, request.invitation.mmToken, "stand-in-region", ticket));
            });
            SocketRule<CancelDirectMatch>((s, request) =>
            {
                if (_proposals.Remove(request.signedMatchContext?.mmToken ?? "", out var proposal)) PushToSocket(proposal.target, new MatchmakingCancelled(0));
            });
            SocketRule<GameMessage>((s, request) =>
            {
                var message = new PlayerMessage
                {
                    gameId = request.gameId, message = request.message,
                    timers = new List<GameTimer> { new GameTimer { tag = "turn", durationMilliseconds = TurnMilliseconds } },
                };
                foreach (var player in _games.GetValueOrDefault(request.gameId ?? "", new List<Account>())) PushToSocket(player, message);
            });
        }

        private Account Other(string id) => _accounts.GetValueOrDefault(id ?? "") ?? throw new Fail(404, ErrorCodes.ResourceNotFound, "unknown account " + id);

        private Account TakeFriendRequest(Account to, string fromId)
        {
            var index = _friendRequests.FindIndex(r => r.to == to && r.from.Id == fromId);
            if (index < 0) throw new Fail(404, ErrorCodes.FriendFriendRequestNotFound, "no friend request from " + fromId);
            var from = _friendRequests[index].from;
            _friendRequests.RemoveAt(index);
            return from;
        }

        private List<ProfileKeyValue> ProfileOf(Account account, List<string> keys) =>
            keys == null ? new List<ProfileKeyValue>() : Profile(account.Id, keys).profile;

        private static byte[] Sign(string what) => Encoding.UTF8.GetBytes("signed by the stand-in: " + what);

        private static SignedAccountId Signed(Account account) => new SignedAccountId(account.Id, ServerTime, Sign(account.Id));

        private string NewGame(params Account[] players)
        {
            var ticket = NextId("ticket");
            _tickets[ticket] = NextId("game");
            _games[_tickets[ticket]] = players.ToList();
            return ticket;
        }
    }
}
