// Stand-in backend: FlatBuffers readers and writers of the friend, matchmaking and game models.
using System.Linq;
using ClientNetworking.Models;
using ClientNetworking.Models.Friend;
using ClientNetworking.Models.GameServer;
using ClientNetworking.Models.Matchmaking;
using ClientNetworking.Flatbuffers;
using Google.FlatBuffers;
using C = com.daldedor.studio.contracts;

namespace StandInBackend
{
    internal static partial class Wire
    {
        private static void SocialWire()
        {
            R(bb =>
            {
                var t = C.client_friend.NamedFriendAction.GetRootAsNamedFriendAction(bb);
                return new NamedFriendAction(t.ExternalToken, t.PtcsAccountGuid, t.PtcsScreenName, t.ProfileKeysLength.ConvertStringList(t.ProfileKeys));
            });
            R(bb =>
            {
                var t = C.client_friend.FriendAction.GetRootAsFriendAction(bb);
                return new FriendAction(t.ExternalToken, t.PtcsAccountGuid);
            });
            R(bb =>
            {
                var t = C.client_friend.FriendAcceptedRequest.GetRootAsFriendAcceptedRequest(bb);
                return new FriendAcceptedRequest(t.ExternalToken, t.PtcsAccountGuid, t.ProfileKeysLength.ConvertStringList(t.ProfileKeys));
            });
            R(bb => new SelfAction(C.client_friend.SelfAction.GetRootAsSelfAction(bb).ExternalToken));
            R(bb =>
            {
                var t = C.client_friend.GetAllFriendRequestsRequest.GetRootAsGetAllFriendRequestsRequest(bb);
                return new GetAllFriendRequestsRequest(t.ExternalToken, t.ProfileKeysLength.ConvertStringList(t.ProfileKeys));
            });
            R(bb =>
            {
                var t = C.client_friend.GetAllFriendsRequest.GetRootAsGetAllFriendsRequest(bb);
                return new GetAllFriendsRequest(t.ExternalToken, t.ProfileKeysLength.ConvertStringList(t.ProfileKeys));
            });
            R(bb =>
            {
                var t = C.client_friend.GetFriendOnlineStatusRequest.GetRootAsGetFriendOnlineStatusRequest(bb);
                return new GetFriendOnlineStatusRequest(t.PtcsAccountGuid, t.ExternalToken);
            });
            R(bb =>
            {
                var t = C.client_matchmaker.BeginMatchmaking.GetRootAsBeginMatchmaking(bb);
                return new BeginMatchmaking(t.Txid, t.GetContextArray());
            });
            R(bb => new CancelMatchmaking(C.client_matchmaker.CancelMatchmaking.GetRootAsCancelMatchmaking(bb).Txid));
            R(bb =>
            {
                var t = C.client_matchmaker.ProposeDirectMatch.GetRootAsProposeDirectMatch(bb);
                return new ProposeDirectMatch(t.Txid, Signed(t.TargetAccountId), t.GetContextArray());
            });
            R(bb =>
            {
                var t = C.client_matchmaker.AcceptDirectMatch.GetRootAsAcceptDirectMatch(bb);
                var i = t.Invitation.Value;
                return new AcceptDirectMatch(t.Txid, new DirectMatchInvitation(i.SourceAccountId, i.MmToken, i.IssuedAt, i.ClientVersion, i.TimeOffsetSeconds,
                    i.GetSharedContextArray(), i.GetSignatureArray()), t.GetContextArray());
            });
            R(bb =>
            {
                var t = C.client_matchmaker.CancelDirectMatch.GetRootAsCancelDirectMatch(bb);
                return new CancelDirectMatch(Signed(t.TargetAccountId), Context(t.SignedMatchContext));
            });
            R(bb =>
            {
                var t = C.client_gameserver.GameMessage.GetRootAsGameMessage(bb);
                return new GameMessage { gameId = t.GameId, message = t.GetMessageArray(), metadata = t.Metadata };
            });
            R(bb =>
            {
                var t = C.client_gameserver.JoinGameRequest.GetRootAsJoinGameRequest(bb);
                return new JoinGameRequest(t.Ticket, Context(t.MatchContext));
            });

            W<FriendOperationResponse>((b, r) => C.client_friend.FriendOperationResponse.CreateFriendOperationResponse(b, b.CreateString(r.message)).Value);
            W<GetAllFriendRequestsResponse>((b, r) => C.client_friend.GetAllFriendRequestsResponse.CreateGetAllFriendRequestsResponse(b,
                C.client_friend.GetAllFriendRequestsResponse.CreateIncomingFriendRequestsVector(b, b.Tables(r.incomingFriendRequests, Request)),
                C.client_friend.GetAllFriendRequestsResponse.CreateOutgoingFriendRequestsVector(b, b.Tables(r.outgoingFriendRequests, Request))).Value);
            W<GetAllBlockedResponse>((b, r) => C.client_friend.GetAllBlockedResponse.CreateGetAllBlockedResponse(b,
                C.client_friend.GetAllBlockedResponse.CreateBlockedInfosVector(b, b.Tables(r.blockedInfos, (b2, i) =>
                    C.client_friend.BlockedInfo.CreateBlockedInfo(b2, b2.CreateString(i.blockedAccountId), b2.CreateString(i.blockedScreenName))))).Value);
            W<GetAllFriendsResponse>((b, r) => C.client_friend.GetAllFriendsResponse.CreateGetAllFriendsResponse(b,
                C.client_friend.GetAllFriendsResponse.CreateFriendInfosVector(b, b.Tables(r.friendInfos, (b2, f) => C.client_friend.FriendInfo.CreateFriendInfo(b2,
                    b2.CreateString(f.friendshipId), b2.CreateString(f.friendAccountId), b2.CreateString(f.friendScreenName),
                    C.client_friend.FriendInfo.CreateFriendProfileDataVector(b2, b2.Tables(f.friendProfileData, ProfileValue)), f.isOnline, Signed(b2, f.signedAccountId))))).Value);
            W<FriendRequestReceivedNotification>((b, r) => C.client_friend.FriendRequestReceivedNotification.CreateFriendRequestReceivedNotification(b,
                b.CreateString(r.ptcsAccountId), b.CreateString(r.screenName), C.client_friend.FriendRequestReceivedNotification.CreateFriendProfileDataVector(b, b.Tables(r.friendProfileData, ProfileValue)),
                Signed(b, r.signedAccountId)).Value);
            W<FriendRequestAcceptedNotification>((b, r) => C.client_friend.FriendRequestAcceptedNotification.CreateFriendRequestAcceptedNotification(b,
                b.CreateString(r.ptcsAccountId), b.CreateString(r.screenName), C.client_friend.FriendRequestAcceptedNotification.CreateFriendProfileDataVector(b, b.Tables(r.friendProfileData, ProfileValue)),
                Signed(b, r.signedAccountId)).Value);
            W<FriendRequestRejectedNotification>((b, r) => C.client_friend.FriendRequestRejectedNotification.CreateFriendRequestRejectedNotification(b, b.CreateString(r.ptcsAccountId), b.CreateString(r.screenName)).Value);
            W<FriendRemovedNotification>((b, r) => C.client_friend.FriendRemovedNotification.CreateFriendRemovedNotification(b, b.CreateString(r.ptcsAccountId), b.CreateString(r.screenName)).Value);
            W<FriendOnlineStatusNotification>((b, r) => C.client_friend.FriendOnlineStatusNotification.CreateFriendOnlineStatusNotification(b,
                b.CreateString(r.accountId), b.CreateString(r.ptcsAccountId), b.CreateString(r.screenName), r.online).Value);
            W<CancellationToken>((b, r) => C.client_matchmaker.CancellationToken.CreateCancellationToken(b, b.CreateString(r.mmToken), r.issuedAt, b.CreateByteArrayOrNull(r.signature)).Value);
            W<JoinGame>((b, r) => C.client_gameserver.JoinGame.CreateJoinGame(b, r.txid, b.CreateString(r.mmToken), b.CreateString(r.region), b.CreateString(r.ticket)).Value);
            W<MatchmakingDenied>((b, r) => C.client_matchmaker.MatchmakingDenied.CreateMatchmakingDenied(b, r.txid, b.CreateString(r.message), r.errorCode).Value);
            W<MatchmakingCancelled>((b, r) => C.client_matchmaker.MatchmakingCancelled.CreateMatchmakingCancelled(b, r.txid).Value);
            W<SignedMatchContext>((b, r) => Context(b, r).Value);
            W<DirectMatchInvitation>((b, r) => C.client_matchmaker.DirectMatchInvitation.CreateDirectMatchInvitation(b, b.CreateString(r.sourceAccountId), b.CreateString(r.mmToken), r.issuedAt,
                b.CreateByteArrayOrNull(r.sharedContext), b.CreateByteArrayOrNull(r.signature), b.CreateString(r.clientVersion), r.timeOffsetSeconds).Value);
            W<PlayerMessage>((b, r) => C.client_gameserver.PlayerMessage.CreatePlayerMessage(b, b.CreateString(r.gameId), b.CreateByteArrayOrNull(r.message),
                C.client_gameserver.PlayerMessage.CreateTimersVector(b, b.Tables(r.timers, (b2, t) => C.client_gameserver.GameTimer.CreateGameTimer(b2, b2.CreateString(t.tag), t.durationMilliseconds)))).Value);
            W<JoinGameResponse>((b, r) => C.client_gameserver.JoinGameResponse.CreateJoinGameResponse(b, b.CreateString(r.gameId)).Value);
            W<ServiceInfoResponse>((b, r) => C.client_gameserver.ServiceInfoResponse.CreateServiceInfoResponse(b, b.CreateString(r.image), b.CreateString(r.commit), b.CreateString(r.sdkVersion),
                b.CreateString(r.engineSource), b.CreateString(r.engineVersion), r.timeTravelOffset, b.CreateString(r.engineAssemblyVersion),
                C.client_gameserver.ServiceInfoResponse.CreateDependencyVersionsVector(b, Pairs(b, r.dependencyVersions))).Value);
        }

        private static SignedAccountId Signed(C.client_signeddata.SignedAccountId? t) =>
            t == null ? null : new SignedAccountId(t.Value.AccountId, t.Value.IssuedAt, t.Value.GetSignatureArray());

        private static Offset<C.client_signeddata.SignedAccountId> Signed(FlatBufferBuilder b, SignedAccountId s) =>
            s == null ? default : C.client_signeddata.SignedAccountId.CreateSignedAccountId(b, b.CreateString(s.accountId), s.issuedAt, b.CreateByteArrayOrNull(s.signature));

        private static SignedMatchContext Context(C.client_signeddata.SignedMatchContext? t) =>
            t == null ? null : new SignedMatchContext(t.Value.MmToken, t.Value.IssuedAt, t.Value.GetMatchContextArray(), t.Value.GetSignatureArray());

        private static Offset<C.client_signeddata.SignedMatchContext> Context(FlatBufferBuilder b, SignedMatchContext c) =>
            C.client_signeddata.SignedMatchContext.CreateSignedMatchContext(b, b.CreateString(c.mmToken), c.issuedAt, b.CreateByteArrayOrNull(c.matchContext), b.CreateByteArrayOrNull(c.signature));

        private static Offset<C.client_friend.FriendRequestInfo> Request(FlatBufferBuilder b, FriendRequestInfo r) =>
            C.client_friend.FriendRequestInfo.CreateFriendRequestInfo(b, b.CreateString(r.friendRequestId), b.CreateString(r.friendAccountId), b.CreateString(r.friendScreenName),
                C.client_friend.FriendRequestInfo.CreateFriendProfileDataVector(b, b.Tables(r.friendProfileData, ProfileValue)), r.online);
    }
}
