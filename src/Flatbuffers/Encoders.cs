/*
 * Serializes client request and payload models into pooled FlatBuffer byte buffers, choosing the
 * encoder by the model's runtime type. Each Encoders instance builds its own type-to-encoder
 * dictionary when it is constructed. That dictionary wraps each strongly typed per-domain encode
 * method so it can be called with an object. Encode takes a buffer from the pool and lets the
 * chosen encoder write through a FlatBufferBuilder bound to that buffer. It then calls
 * ExposeByteBufferContent and hands the buffer to the caller.
 */
using ClientNetworking.Models;
using ClientNetworking.Models.Account;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Commerce.Coupon;
using ClientNetworking.Models.Config;
using ClientNetworking.Models.Friend;
using ClientNetworking.Models.GameServer;
using ClientNetworking.Models.Inventory;
using ClientNetworking.Models.Leaderboard;
using ClientNetworking.Models.Matchmaking;
using ClientNetworking.Models.Migration;
using ClientNetworking.Models.Profile;
using ClientNetworking.Models.Query;
using ClientNetworking.Models.Routing;
using ClientNetworking.Models.User;
using ClientNetworking.Models.WebSocket;
using ClientNetworking.Util;
using Google.FlatBuffers;
using System;
using System.Collections.Generic;
using VerifyCouponsRequest = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsRequest;
using RedeemCouponsRequest = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsRequest;

namespace ClientNetworking.Flatbuffers
{
    internal class Encoders
    {
        /// <summary>
        /// Registers one encoder per model type. Dictionary.Add makes a duplicate registration
        /// throw ArgumentException, and that surfaces whenever an Encoders instance is created,
        /// because the _encoders field initializer calls this method.
        /// </summary>
        private static Dictionary<Type, Action<FlatBufferBuilder, object>> CreateEncodingMap()
        {
            var map = new Dictionary<Type, Action<FlatBufferBuilder, object>>();
            En<AuthRequest>(Account.EncodeAuthRequest, in map);
            En<LoginRequest>(Account.EncodeLoginRequest, in map);
            En<RegisterRequest>(Account.EncodeRegisterRequest, in map);
            En<SessionUpdatePayload>(Account.EncodeSessionUpdatePayload, in map);

            En<BatchPurchaseCountsRequest>(Commerce.EncodeBatchPurchaseCountsRequest, in map);
            En<GetInvoiceRequest>(Commerce.EncodeGetInvoiceRequest, in map);
            En<PurchaseShopOfferingsRequest>(Commerce.EncodePurchaseShopOfferingsRequest, in map);
            En<RedeemCouponsRequest>(Commerce.EncodeRedeemCouponsRequest, in map);
            En<VerifyCouponsRequest>(Commerce.EncodeVerifyCouponsRequest, in map);

            En<ConfigDocumentGetMultipleRequest>(Config.EncodeConfigDocumentGetMultipleRequest, in map);
            En<ConfigDocumentGetRequest>(Config.EncodeConfigDocumentGetRequest, in map);

            En<FriendAcceptedRequest>(Friends.EncodeFriendAcceptedRequest, in map);
            En<FriendAction>(Friends.EncodeFriendAction, in map);
            En<GetAllFriendRequestsRequest>(Friends.EncodeGetAllFriendRequestsRequest, in map);
            En<GetAllFriendsRequest>(Friends.EncodeGetAllFriendsRequest, in map);
            En<GetFriendOnlineStatusRequest>(Friends.EncodeGetFriendOnlineStatusRequest, in map);
            En<NamedFriendAction>(Friends.EncodeNamedFriendAction, in map);
            En<SelfAction>(Friends.EncodeSelfAction, in map);

            En<BatchCollectionsRequest>(Collections.EncodeBatchCollectionsRequest, in map);
            En<CreateCollectionRequest>(Collections.EncodeCreateCollectionRequest, in map);
            En<DeleteCollectionRequest>(Collections.EncodeDeleteCollectionRequest, in map);
            En<GetCollectionRequest>(Collections.EncodeGetCollectionRequest, in map);
            En<ListUpdatedCollectionsRequest>(Collections.EncodeListUpdatedCollectionsRequest, in map);
            En<UpdateCollectionRequest>(Collections.EncodeUpdateCollectionRequest, in map);

            En<CardDexViewedRequest>(CardDex.EncodeCardDexViewedRequest, in map);

            En<GetProgressionsRequest>(Progression.EncodeGetProgressionsRequest, in map);

            En<AcceptDirectMatch>(Matchmaking.EncodeAcceptDirectMatch, in map);
            En<BeginMatchmaking>(Matchmaking.EncodeBeginMatchmaking, in map);
            En<CancelDirectMatch>(Matchmaking.EncodeCancelDirectMatch, in map);
            En<CancelMatchmaking>(Matchmaking.EncodeCancelMatchmaking, in map);
            En<ProposeDirectMatch>(Matchmaking.EncodeProposeDirectMatch, in map);

            En<GameMessage>(Games.EncodeGameMessage, in map);
            En<JoinGameRequest>(Games.EncodeJoinGameRequest, in map);

            En<QueryRequest>(Queries.EncodeQueryRequest, in map);

            En<TCGOMigrationRequest>(Migration.EncodeMigrationRequest, in map);

            En<ProfileDataGetAllRequest>(Profile.EncodeProfileDataGetAllRequest, in map);
            En<ProfileDataGetRequest>(Profile.EncodeProfileDataGetRequest, in map);

            En<DataStoreGetRequest>(UserData.EncodeDataStoreGetRequest, in map);
            En<DataStoreOverwriteRequest>(UserData.EncodeDataStoreOverwriteRequest, in map);
            En<DataStoreSaveRequest>(UserData.EncodeDataStoreSaveRequest, in map);

            En<QueryRouteRequest>(Routing.EncodeQueryRouteRequest, in map);

            En<HeartbeatPayload>(Socket.EncodeHeartbeatPayload, in map);
            En<PingPayload>(Socket.EncodePingPayload, in map);
            En<SessionStart>(Socket.EncodeSessionStart, in map);

            En<Client.Counters>(Counters.EncodeCounters, in map);
            En<ReadScores>(Leaderboard.EncodeReadScores, in map);
            En<ReadScoresByRange>(Leaderboard.EncodeReadScoresByRange, in map);
            En<ReadScoresForPlayers>(Leaderboard.EncodeReadScoresForPlayers, in map);

            return map;
        }

        /// <summary>
        /// Adapts a typed encoder to the map's object signature. The (T) cast inside the lambda
        /// runs on every call and succeeds when reached through Encode, because the lookup key is
        /// the object's exact runtime type. The in modifier only stops the map variable from being
        /// reassigned; entries can still be added.
        /// </summary>
        private static void En<T>(Action<FlatBufferBuilder, T> action, in Dictionary<Type, Action<FlatBufferBuilder, object>> map)
        {
            map.Add(typeof(T), ((builder, model) => action(builder, (T)model)));
        }

        /// <summary>
        /// Built per instance during construction, so each Encoders object holds its own complete
        /// map.
        /// </summary>
        private readonly Dictionary<Type, Action<FlatBufferBuilder, object>> _encoders = CreateEncodingMap();

        /// <summary>
        /// Lookup uses value.GetType(), so a null value throws NullReferenceException, and a
        /// subclass of a registered model is not found and goes to the throw below.
        /// </summary>
        public ReusableBuffer Encode(object value)
        {

            if (_encoders.TryGetValue(value.GetType(), out var encoder))
            {
                // The pooled buffer is taken only after a matching encoder is found, so an
                // unsupported type never draws a buffer from the pool.
                var artifact = BufferPool.GetBuffer();
                // The builder writes into the byte buffer attached to the pooled artifact rather
                // than allocating one of its own.
                var builder = new FlatBufferBuilder(artifact.AttachByteBuffer());

                encoder(builder, value);
                // This call comes after the encoder returns, so all writing through the builder
                // has finished before the artifact is prepared for the caller.
                artifact.ExposeByteBufferContent();
                return artifact;
            }

            // Every type without an En registration ends here, before any buffer is taken from the
            // pool.
            throw new InvalidOperationException(
                $"No FlatBuffer encoder is defined for type {value.GetType()}");
        }
    }
}
