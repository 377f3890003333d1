/*
 * Declares the public client interface for this networking library. It combines account login and
 * token refresh, shops and wallet, config documents, the WebSocket connection and its pushed
 * messages, friends, games, inventory, collections, leaderboards, matchmaking, profile data,
 * queries and user data storage. Request methods return Task and report results through optional
 * per-call success and ErrorHandler callbacks. Server-pushed messages are delivered through
 * settable handler properties. Connection state, routing region and token claims are exposed as
 * read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ClientNetworking.Models;
using ClientNetworking.Models.Account;
using ClientNetworking.Models.Client;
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
using VerifyCouponsRequest = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsRequest;
using VerifyCouponsResponse = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsResponse;
using RedeemCouponsRequest = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsRequest;
using RedeemCouponsResponse = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsResponse;

namespace ClientNetworking
{
    /// <summary>
    /// Called with the client that finished connecting, so a single handler can serve more than one
    /// client.
    /// </summary>
    public delegate void ConnectedHandler(IClient sdk);

    /// <summary>
    /// Unlike ErrorHandler, there is no HttpResponseMessage, so connection failures carry only the
    /// parsed ErrorResponse.
    /// </summary>
    public delegate void ConnectionErrorHandler(IClient sdk, ErrorResponse error);

    /// <summary>
    /// Receives both the raw HTTP response and the parsed ErrorResponse, so status codes and
    /// headers are still available to the caller.
    /// </summary>
    public delegate void ErrorHandler(IClient sdk, HttpResponseMessage response, ErrorResponse error);

    /// <summary>
    /// Extends IDisposable, so the client is meant to be disposed when no longer used.
    /// </summary>
    public interface IClient : IDisposable
    {
        /// <summary>
        /// Success and failure callbacks default to null across these methods, so callers may await
        /// the Task and omit either callback.
        /// </summary>
        Task RegisterAsync(ResponseHandler<TokenResponse> success = null, ErrorHandler failure = null);

        Task AuthAsync(string authToken, string authType, ResponseHandler<TokenResponse> success = null,
            ErrorHandler failure = null);

        Task RefreshAsync(ResponseHandler<TokenResponse> success = null, ErrorHandler failure = null);

        Task LoginAsync(string authToken, string authType, ResponseHandler<TokenResponse> success = null,
            ErrorHandler failure = null);

        /// <summary>
        /// Each claim handler receives the current StudioJwt together with the single claim value
        /// that was added, removed or changed.
        /// </summary>
        ClaimChangeHandler<SessionFlag> OnDisciplineAdded { get; set; }
        ClaimChangeHandler<SessionFlag> OnDisciplineRemoved { get; set; }
        ClaimChangeHandler<SessionFlag> OnRoleAdded { get; set; }
        ClaimChangeHandler<SessionFlag> OnRoleRemoved { get; set; }
        ClaimChangeHandler<string> OnScreenNameChange { get; set; }
        ClaimChangeHandler<TimeSpan> OnTimeOffsetChange { get; set; }

        /// <summary>
        /// The three overloads differ only in gameContext: none, raw bytes, or a value of any type
        /// T.
        /// </summary>
        Task PurchaseCatalogAsync(List<PurchaseRequestDatum> purchaseRequestDetails, string idempotencyKey, ResponseHandler<PurchaseShopOfferingsResponse> success = null, ErrorHandler failure = null);
        Task PurchaseCatalogAsync(List<PurchaseRequestDatum> purchaseRequestDetails, string idempotencyKey, byte[] gameContext, ResponseHandler<PurchaseShopOfferingsResponse> success = null, ErrorHandler failure = null);
        Task PurchaseCatalogAsync<T>(List<PurchaseRequestDatum> purchaseRequestDetails, string idempotencyKey, T gameContext, ResponseHandler<PurchaseShopOfferingsResponse> success = null, ErrorHandler failure = null);
        Task GetPurchaseCountsAsync(BatchPurchaseCountsRequest request, ResponseHandler<BatchPurchaseCountsResponse> success = null, ErrorHandler failure = null);
        Task GetActiveShopOfferingsAsync(ResponseHandler<GetActiveShopOfferingsResponse> success = null, ErrorHandler failure = null);
        Task GetInvoiceStatusAsync(string invoiceId, ResponseHandler<GetInvoiceStatusResponse> success = null, ErrorHandler failure = null);
        Task GetWalletAsync(ResponseHandler<GetWalletResponse> success = null, ErrorHandler failure = null);
        Task VerifyCouponsAsync(VerifyCouponsRequest request, ResponseHandler<VerifyCouponsResponse> success = null, ErrorHandler failure = null);
        Task RedeemCouponsAsync(RedeemCouponsRequest request, ResponseHandler<RedeemCouponsResponse> success = null, ErrorHandler failure = null);
        
        /// <summary>
        /// ifNewerThanVersion is passed as a string, separate from docId.
        /// </summary>
        Task GetConfigDocumentAsync(string docId, string ifNewerThanVersion, ResponseHandler<ConfigDocumentGetResponse> success = null, ErrorHandler failure = null);
        Task GetConfigDocumentsAsync(IEnumerable<ConfigDocumentGetRequest> docRequests, ResponseHandler<ConfigDocumentGetMultipleResponse> success = null, ErrorHandler failure = null);
        Task ListClientVersionsResponseAsync(ResponseHandler<ListClientVersionsResponse> success = null, ErrorHandler failure = null);
        /// <summary>
        /// ConfigDocNotification values are pushed through this handler rather than returned by any
        /// request method.
        /// </summary>
        MessageHandler<ConfigDocNotification> OnConfigDocNotification { get; set; }

        /// <summary>
        /// Unlike the HTTP methods, both callbacks here are required parameters with no null
        /// default.
        /// </summary>
        Task ConnectAsync(ConnectedHandler connectionCallback, ConnectionErrorHandler failure);
        Task DisconnectAsync();
        /// <summary>
        /// Returns nothing. The only related typed result in this interface is the PingPayload
        /// delivered to OnPing.
        /// </summary>
        void SendPing(string message);
        void DumpWebsocketEvents(Action<string> consumer);

        void _Debug_InjectNetworkEvent(InjectedNetworkEvent type);
        void _Debug_DelayNextReconnect(Action untilCompleted);

        /// <summary>
        /// IncrementMetric is synchronous, while EmitMetrics returns a Task.
        /// </summary>
        void IncrementMetric(string name, string info);

        Task EmitMetrics();

        string AccountId { get; }
        string App { get; }
        string ClientVersion { get; }
        StudioJwt StudioAccessToken { get; }
        string CurrentRegion { get; }
        bool IsConnected { get; }
        string ClientId { get; }
        NetworkStatus Status { get; }
        DisconnectRationale ClosedReason { get; }
        IClientLogger Logger { get; }
        /// <summary>
        /// OnNetworkStatusChange and OnDisconnect are settable delegates, so assigning replaces any
        /// earlier handler instead of adding to it.
        /// </summary>
        NetworkStatusChangeHandler OnNetworkStatusChange { get; set; }
        DisconnectRationaleHandler OnDisconnect { get; set; }
        TimeSpan TimeTravelOffset { get; }
        string ServiceGroup { get; }
        /// <summary>
        /// Nullable, so callers must handle a null server time.
        /// </summary>
        DateTime? CurrentServerTime { get; }
        ServerTimeAvailable serverTimeAvailable { get; set; }
        string PlatformSessionId { get; }
        MessageHandler<ErrorMessage> OnErrorMessage { get; set; }
        MessageHandler<GlobalMessage> OnGlobalMessage { get; set; }
        MessageHandler<PingPayload> OnPing { get; set; }
        MessageHandler<SessionUpdatePayload> OnSessionUpdate { get; set; }
        
        [Obsolete("Use GetFriendOnlineStatus(string friendPtcsGuid, string externalToken) instead")]
        void GetFriendOnlineStatus(string friendPtcsGuid);
        /// <summary>
        /// Like GetAllFriends, this is void with no callbacks. Results can only come through the
        /// handler properties such as OnFriendOnlineStatus.
        /// </summary>
        void GetFriendOnlineStatus(string friendPtcsGuid, string externalToken);
        Task RemoveFriendAsync(string externalToken, string ptcsAccountGuid, ResponseHandler<RemoveFriendResponse> success = null, ErrorHandler failure = null);
        
        [Obsolete("This calls the overload with an empty list of profile keys - use the overload and pass the empty list directly if needed")]
        Task GetAllFriendRequestsAsync(string externalToken, ResponseHandler<GetAllFriendRequestsResponse> success = null, ErrorHandler failure = null);
        
        Task GetAllFriendRequestsAsync(string externalToken, List<string> profileKeys, ResponseHandler<GetAllFriendRequestsResponse> success = null, ErrorHandler failure = null);
        /// <summary>
        /// No success or failure callback is offered. GetAllFriendsResponse appears in this
        /// interface only as OnGetAllFriendsResponse.
        /// </summary>
        void GetAllFriends(string externalToken, List<string> profileKeys);
        Task AcceptFriendRequestAsync(string externalToken, string ptcsAccountGuid, List<string> profileKeys, ResponseHandler<FriendOperationResponse> success = null, ErrorHandler failure = null);
        Task BlockFriendRequestAsync(string externalToken, string ptcsAccountGuid, ResponseHandler<FriendOperationResponse> success = null, ErrorHandler failure = null);
        Task RejectFriendRequestAsync(string externalToken, string ptcsAccountGuid, ResponseHandler<FriendOperationResponse> success = null, ErrorHandler failure = null);
        Task SendFriendRequestAsync(string externalToken, string ptcsAccountGuid, string ptcsScreenName, List<string> profileKeys, ResponseHandler<FriendOperationResponse> success = null, ErrorHandler failure = null);
        Task GetAllBlockedAsync(string externalToken, ResponseHandler<GetAllBlockedResponse> success = null, ErrorHandler failure = null);
        Task UnblockUserAsync(string externalToken, string ptcsAccountGuid, ResponseHandler<UnblockUserResponse> success = null, ErrorHandler failure = null);

        MessageHandler<FriendRequestReceivedNotification> OnFriendRequestReceived { get; set; }
        MessageHandler<FriendRequestAcceptedNotification> OnFriendRequestAccepted { get; set; }
        MessageHandler<FriendRequestRejectedNotification> OnFriendRequestRejected { get; set; }
        MessageHandler<GetAllFriendsResponse> OnGetAllFriendsResponse { get; set; }
        MessageHandler<FriendOnlineStatusNotification> OnFriendOnlineStatus { get; set; }
        MessageHandler<FriendRemovedNotification> OnFriendRemoved { get; set; }

        /// <summary>
        /// Accepts either a bare ticket string or a full JoinGameRequest.
        /// </summary>
        Task JoinGameAsync(string ticket, ResponseHandler<JoinGameResponse> success = null, ErrorHandler failure = null);
        Task JoinGameAsync(JoinGameRequest request, ResponseHandler<JoinGameResponse> success = null, ErrorHandler failure = null);

        Task GetServiceInfoAsync(ResponseHandler<ServiceInfoResponse> success = null, ErrorHandler failure = null);
        void SendGameMessage(GameMessage message);

        MessageHandler<PlayerMessage> OnPlayerMessage { get; set; }
        /// <summary>
        /// A delegate rather than a stored string, so the game id is obtained by calling it.
        /// </summary>
        GameIdProvider CurrentGameId { get; set; }

        Task GetProgressionsAsync(GetProgressionsRequest request, ResponseHandler<GetProgressionsResponse> success = null, ErrorHandler failure = null);

        Task GetInventoryAsync(ResponseHandler<GetInventoryResponse> success = null, ErrorHandler failure = null);

        Task ListCollectionsAsync(ResponseHandler<ListCollectionsResponse> success = null, ErrorHandler failure = null);
        Task GetCollectionDetailsAsync(ResponseHandler<CollectionDetailsResponse> success = null, ErrorHandler failure = null);
        /// <summary>
        /// Maps collection ids to long versions.
        /// </summary>
        Task GetUpdatedCollectionDetailsAsync(Dictionary<string, long> collectionIdsAndVersions, ResponseHandler<CollectionDetailsResponse> success = null, ErrorHandler failure = null);
        Task GetCollectionAsync(string collectionId, ResponseHandler<GetCollectionResponse> success = null, ErrorHandler failure = null);
        /// <summary>
        /// Unlike its neighbours, success has no default and must be supplied.
        /// </summary>
        Task GetCollectionsAsync(IList<string> collectionIds, ResponseHandler<CollectionDetailsResponse> success, ErrorHandler failure = null);
        Task DeleteCollectionAsync(string collectionId, ResponseHandler<CollectionResponse> success = null, ErrorHandler failure = null);
        Task CreateCollectionAsync(CreateCollectionRequest request, ResponseHandler<CollectionResponse> success = null, ErrorHandler failure = null);
        Task UpdateCollectionAsync(UpdateCollectionRequest request, ResponseHandler<CollectionResponse> success = null, ErrorHandler failure = null);

        Task GetCardDexDataAsync(ResponseHandler<CardDexResponse> success = null, ErrorHandler failure = null);
        Task SetCardDexViewedAsync(CardDexViewedRequest request, ResponseHandler<CardDexViewedResponse> success = null, ErrorHandler failure = null);

        Task ReadScoresAsync(ReadScores request, ResponseHandler<LeaderboardEntries> success = null, ErrorHandler failure = null);
        Task ReadPlayerScoresAsync(ReadScoresForPlayers request, ResponseHandler<LeaderboardEntries> success = null, ErrorHandler failure = null);
        Task ReadScoresByRangeAsync(ReadScoresByRange request, ResponseHandler<LeaderboardEntries> success = null, ErrorHandler failure = null);
        /// <summary>
        /// Takes the same ReadScoresByRange request as ReadScoresByRangeAsync but returns a single
        /// LeaderboardEntry instead of LeaderboardEntries.
        /// </summary>
        Task ReadArchivedScoreAsync(ReadScoresByRange request, ResponseHandler<LeaderboardEntry> success = null, ErrorHandler failure = null);

        /// <summary>
        /// transactionId defaults to 0 and context to null when omitted.
        /// </summary>
        void SendBeginMatchmaking(long transactionId = 0, byte[] context = null);
        void SendCancelMatchmaking(long transactionId = 0);
        void SendProposeDirectMatch(ProposeDirectMatch message);
        void SendAcceptDirectMatch(AcceptDirectMatch message);
        void SendCancelDirectMatch(CancelDirectMatch message);

        MessageHandler<MatchmakingCancelled> OnMatchmakingCancelled { get; set; }
        MessageHandler<MatchmakingDenied> OnMatchmakingDenied { get; set; }
        MessageHandler<JoinGame> OnJoinGame { get; set; }
        MessageHandler<DirectMatchInvitation> OnDirectMatchInvitation { get; set; }
        MessageHandler<SignedMatchContext> OnSignedMatchContext { get; set; }
        /// <summary>
        /// This CancellationToken is the type from the imported model namespaces, matched by name
        /// resolution, not necessarily System.Threading's.
        /// </summary>
        MessageHandler<CancellationToken> OnCancellationToken { get; set; }

        Task GetTCGOMigrationStatusAsync(ResponseHandler<TCGOMigrationStatusResponse> success = null, ErrorHandler failure = null);
        Task StartTCGOMigrationAsync(bool dryRun, ResponseHandler<TCGOMigrationResponse> success = null, ErrorHandler failure = null);

        Task GetProfileDataAsync(string key, ResponseHandler<ProfileDataGetResponse> success = null, ErrorHandler failure = null);
        /// <summary>
        /// Accepts one key or a list of keys. Both return a ProfileDataGetResponse.
        /// </summary>
        Task GetProfileDataAsync(List<string> keys, ResponseHandler<ProfileDataGetResponse> success = null, ErrorHandler failure = null);
        Task GetAllProfileDataAsync(ResponseHandler<ProfileDataGetResponse> success = null, ErrorHandler failure = null);

        Task QueryAsync(string queryId, byte[] gameContext, ResponseHandler<QueryResponse> success = null, ErrorHandler failure = null);
        /// <summary>
        /// The generic overload takes a typed context in place of the raw bytes QueryAsync takes.
        /// </summary>
        Task QueryAsyncWithJsonContext<T>(string queryId, T gameContext, ResponseHandler<QueryResponse> success = null, ErrorHandler failure = null);
        MessageHandler<QueryMessage> OnQueryMessage { get; set; }

        /// <summary>
        /// All three user-data calls report a DataStoreItem to their success callback.
        /// </summary>
        Task GetUserDataAsync(string key, ResponseHandler<DataStoreItem> success = null, ErrorHandler failure = null);
        Task SaveUserDataAsync(DataStoreItem item, ResponseHandler<DataStoreItem> success = null, ErrorHandler failure = null);
        Task OverWriteUserData(DataStoreItem item, ResponseHandler<DataStoreItem> success = null, ErrorHandler failure = null);
    }

    /// <summary>
    /// A pluggable sink with separate channels for ordinary log lines and errors.
    /// </summary>
    public interface IClientLogger
    {
        void Log(string message);
        void Error(string message);
    }

    public enum DisconnectRationale
    {
        /// <summary>
        /// None is 0, the enum's default value, so an unset rationale reads as None.
        /// </summary>
        None = 0,
        PolicyViolation = 1,
        LoggedInOnMultipleClients = 2,
        BadAuth = 3,
        BootedByAdmin = 4
    }

    public delegate void DisconnectRationaleHandler(DisconnectRationale rationale);

    public delegate string GameIdProvider();

    /// <summary>
    /// The in modifier makes T contravariant, so a handler for a base type can be used where one
    /// for a derived claim type is expected.
    /// </summary>
    public delegate void ClaimChangeHandler<in T>(StudioJwt accessToken, T claimValue);
}
