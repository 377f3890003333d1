/*
 * Turns FlatBuffer-encoded byte buffers into client model objects, choosing the decoder by the
 * model type the caller asks for. Decode<T> looks up typeof(T) in a static dictionary that maps
 * each model type to a function reading the matching FlatBuffer root table. The two error types
 * are decoded by private methods in this class, and every other entry points to a decoder in a
 * per-domain class. The dictionary is built once, when the class is first used, and the shown code
 * only reads it after that.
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
using Google.FlatBuffers;
using System;
using System.Collections.Generic;
using FlatClientErrors = com.daldedor.studio.contracts.client_errors;
using VerifyCouponsResponse = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsResponse;
using RedeemCouponsResponse = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsResponse;

namespace ClientNetworking.Flatbuffers
{
    internal static class Decoders
    {
        /// <summary>
        /// Lookup is by exact type, so asking for a base class or interface of a registered model
        /// finds no entry and throws. The (T) cast assumes the mapped function really returns a T
        /// and fails with InvalidCastException otherwise.
        /// </summary>
        public static T Decode<T>(ByteBuffer buffer)
        {
            if (Map.TryGetValue(typeof(T), out var decoder))
                return (T) decoder(buffer);
            // Every type that has no Map entry lands here, so a new model needs its own Map entry
            // before Decode<T> can read it.
            throw new InvalidOperationException($"No FlatBuffer decoder is defined for type {typeof(T)}");
        }

        /// <summary>
        /// Reads an ErrorResponse root table and copies each entry of its Errors vector, in order,
        /// into a ServiceError holding that entry's code and message. An empty vector yields an
        /// empty list.
        /// </summary>
        private static ErrorResponse DecodeErrorResponse(ByteBuffer bytes)
        {
            // GetRootAs reads the root table offset at the buffer's current position, so the
            // buffer must be positioned at the start of the message.
            var response = FlatClientErrors.ErrorResponse.GetRootAsErrorResponse(bytes);

            // ConvertList calls response.Errors(i) for i from 0 to ErrorsLength - 1. For example,
            // ErrorsLength 2 reads indices 0 and 1 and yields two ServiceError objects.
            return new ErrorResponse(
                Decoding.ConvertList(response.ErrorsLength,
                response.Errors, error => new ClientNetworking.Models.ServiceError(error.Code, error.Message)));
        }

        /// <summary>
        /// Copies Txid, ErrorCode and Message from a single ErrorMessage table straight into the
        /// model, with no checks on their values.
        /// </summary>
        private static ErrorMessage DecodeErrorMessage(ByteBuffer bytes)
        {
            var message = FlatClientErrors.ErrorMessage.GetRootAsErrorMessage(bytes);

            return new ErrorMessage(
                message.Txid,
                message.ErrorCode,
                message.Message);
        }
        /// <summary>
        /// Returns object so that one dictionary can hold decoders for unrelated models.
        /// Method-group conversion to this delegate allows only reference conversions on the return
        /// type, so each mapped method must return a class and not a struct.
        /// </summary>
        private delegate object Decoder(ByteBuffer bytes);
        /// <summary>
        /// The collection initializer calls Add for every pair, so listing a type twice throws
        /// while static state is initialized, and each later use of Decoders then fails with
        /// TypeInitializationException. Keys must be the exact types callers pass to
        /// Decode&lt;T&gt;; the coupon response keys are the Commerce.Coupon types named by the
        /// using aliases at the top of the file.
        /// </summary>
        private static readonly Dictionary<Type, Decoder> Map = new()
        {
            { typeof(ErrorMessage), DecodeErrorMessage },
            { typeof(ErrorResponse), DecodeErrorResponse },

            { typeof(SessionUpdatePayload), Account.DecodeSessionUpdatePayload },
            { typeof(TokenResponse), Account.DecodeTokenResponse },

            { typeof(BatchPurchaseCountsResponse), Commerce.DecodeBatchPurchaseCountsResponse },
            { typeof(RedeemCouponsResponse), Commerce.DecodeRedeemCouponsResponse },
            { typeof(VerifyCouponsResponse), Commerce.DecodeVerifyCouponsResponse },
            { typeof(GetActiveShopOfferingsResponse), Commerce.DecodeGetActiveShopOfferingsResponse },
            { typeof(GetInvoiceStatusResponse), Commerce.DecodeGetInvoiceStatusResponse },
            { typeof(GetWalletResponse), Inventory.DecodeGetWalletResponse },
            { typeof(PurchaseShopOfferingsResponse), Commerce.DecodePurchaseShopOfferingsResponse },

            { typeof(ConfigDocumentGetMultipleResponse), Config.DecodeConfigDocumentGetMultipleResponse },
            { typeof(ConfigDocumentGetResponse), Config.DecodeConfigDocumentGetResponse },
            { typeof(ListClientVersionsResponse), Config.DecodeListClientVersionsResponse },

            { typeof(FriendOnlineStatusNotification), Friends.DecodeFriendOnlineStatus },
            { typeof(FriendOperationResponse), Friends.DecodeBlockFriendRequestResponse },
            { typeof(FriendRemovedNotification), Friends.DecodeFriendRemoved },
            { typeof(FriendRequestAcceptedNotification), Friends.DecodeFriendRequestAccepted },
            { typeof(FriendRequestReceivedNotification), Friends.DecodeFriendRequestReceived },
            { typeof(FriendRequestRejectedNotification), Friends.DecodeFriendRequestRejected },
            { typeof(GetAllBlockedResponse), Friends.DecodeGetAllBlockedResponse },
            { typeof(GetAllFriendRequestsResponse), Friends.DecodeGetAllFriendRequestsResponse },
            { typeof(GetAllFriendsResponse), Friends.DecodeGetAllFriendsResponse },

            { typeof(JoinGameResponse), Games.DecodeJoinGameResponse },
            { typeof(PlayerMessage), Games.DecodePlayerMessage },
            { typeof(ServiceInfoResponse), Games.DecodeServiceInfoResponse },

            { typeof(CardDexResponse), CardDex.DecodeCardDexResponse },
            { typeof(CardDexViewedResponse), CardDex.DecodeCardDexViewedResponse },
            { typeof(CollectionDetailsResponse), Inventory.DecodeCollectionDetailsResponse },
            { typeof(CollectionResponse), Inventory.DecodeCollectionResponse },
            { typeof(GetCollectionResponse), Inventory.DecodeGetCollectionResponse },
            { typeof(GetInventoryResponse), Inventory.DecodeGetInventoryResponse },
            { typeof(GetProgressionResponse), Progression.DecodeGetProgressionResponse },
            { typeof(GetProgressionsResponse), Progression.DecodeGetProgressionsResponse },
            { typeof(ListCollectionsResponse), Inventory.DecodeListCollectionsResponse },
            
            { typeof(LeaderboardEntries), Leaderboard.DecodeLeaderboardEntries },
            { typeof(LeaderboardEntry), Leaderboard.DecodeLeaderboardEntry },

            { typeof(CancellationToken), Matchmaking.DecodeCancellationToken },
            { typeof(DirectMatchInvitation), Matchmaking.DecodeDirectMatchInvitation },
            { typeof(JoinGame), Matchmaking.DecodeJoinGame },
            { typeof(MatchmakingCancelled), Matchmaking.DecodeMatchmakingCancelled },
            { typeof(MatchmakingDenied), Matchmaking.DecodeMatchmakingDenied },

            { typeof(TCGOMigrationResponse), Migration.DecodeTCGOMigrationResponse },
            { typeof(TCGOMigrationStatusResponse), Migration.DecodeTCGOMigrationStatusResponse },

            { typeof(ProfileDataGetResponse), Profile.DecodeProfileDataGetResponse },

            { typeof(QueryMessage), Queries.DecodeQueryMessage },
            { typeof(QueryResponse), Queries.DecodeQueryResponse },

            { typeof(QueryRouteResponse), Routing.DecodeQueryRouteResponse },

            { typeof(SignedMatchContext), Games.DecodeSignedMatchContext },

            { typeof(DataStoreGetResponse), UserData.DecodeDataStoreGetResponse },
            { typeof(DataStorePutResponse), UserData.DecodeDataStorePutResponse },

            { typeof(ConfigDocNotification), Socket.DecodeConfigDocNotificationList },
            { typeof(ConfigDocNotificationData), Socket.DecodeConfigDocNotification },
            { typeof(GlobalMessage), Socket.DecodeGlobalMessage },
            { typeof(HeartbeatPayload), Socket.DecodeHeartbeatPayload },
            { typeof(PingPayload), Socket.DecodePingPayload }
        };
    }
}
