/*
 * Implements a client that talks to backend services over HTTP and over a STOMP-framed websocket.
 * Most public methods post a request object to a fixed service path through SucceedOrFail.
 * SucceedOrFail first checks that an access token is held and current, then hands the decoded
 * result to the caller's success handler; failures go to the error handler or are thrown when none
 * is given. Token calls store the new token and, if a websocket is open, push it to the live
 * session. Incoming frames are routed by payload type name to settable handlers, some preceded by
 * internal interceptors. Usage counters collect in a fixed-size ring buffer and are posted in
 * batches, and queries can be forced to run one at a time through a queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Timers;
using System.Net.Http;
using System.Threading.Tasks;
using ClientNetworking.Codecs;
using ClientNetworking.Models;
using ClientNetworking.Models.Account;
using ClientNetworking.Models.Client;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Commerce.Coupon;
using ClientNetworking.Models.Config;
using ClientNetworking.Models.GameServer;
using ClientNetworking.Models.Inventory;
using ClientNetworking.Models.Leaderboard;
using ClientNetworking.Models.Matchmaking;
using ClientNetworking.Models.Migration;
using ClientNetworking.Models.Profile;
using ClientNetworking.Models.Query;
using ClientNetworking.Models.Friend;
using ClientNetworking.Models.User;
using ClientNetworking.Models.WebSocket;
using ClientNetworking.Socket;
using ClientNetworking.Stomp;
using ClientNetworking.Util;
using static ClientNetworking.Util.Utils;
using Commands = ClientNetworking.Socket.Commands;
using VerifyCouponsRequest = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsRequest;
using VerifyCouponsResponse = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsResponse;
using RedeemCouponsRequest = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsRequest;
using RedeemCouponsResponse = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsResponse;

namespace ClientNetworking
{
    /// <summary>
    /// Callers must hold a token from RegisterAsync or LoginAsync before ConnectAsync or any call
    /// gated by JwtIsInvalid. Without one, ReconnectAsync throws and gated HTTP calls report
    /// NO_CREDENTIALS.
    /// </summary>
    public class Client : IClient, IDisposable
    {
        /// <summary>
        /// Sentinel game id meaning no game is known; DetermineBestFitGameId treats it the same as
        /// an empty id.
        /// </summary>
        private const string NoGameId = "none";

        /// <summary>
        /// Set from the join response in JoinGameAsync and read by the default CurrentGameId
        /// provider. That provider is also called from the metrics timer's Elapsed event, which
        /// System.Timers.Timer raises on a thread-pool thread.
        /// </summary>
        private volatile string _currentGameId = NoGameId;
        /// <summary>
        /// Remembers the last real game id handed out for metrics, so one emit after the provider
        /// falls back to none still carries it.
        /// </summary>
        private volatile string _lastReadGameId = NoGameId;
        /// <summary>
        /// FIFO of pending sequential queries. The head is the query running or about to run, and
        /// it stays queued until its callback calls QueryNextInSequence.
        /// </summary>
        private readonly ConcurrentQueue<SequentialQuery> _sequence = new ConcurrentQueue<SequentialQuery>();
        /// <summary>
        /// Counts player messages since the last successful join; PlayerMessageInterceptor samples
        /// a metric from it.
        /// </summary>
        private volatile int _gameMessageCount = 0;

        /// <summary>
        /// Fixed at construction. When true, QueryAsync routes through the sequential queue instead
        /// of calling the query endpoint directly.
        /// </summary>
        private readonly bool _sequentialQueries;
        private readonly TokenHolder _tokenHolder;
        private readonly HttpRouter _router;
        /// <summary>
        /// Maps a frame's payload type name to a decode-and-forward action; built once by
        /// CreateMessageHandlerMapping.
        /// </summary>
        private readonly Dictionary<string, Action<string, ReusableBuffer>> _handlers;
        private readonly ICodec _codec;
        private readonly HttpLayer _http;
        /// <summary>
        /// Replaced on every ReconnectAsync and set to null by DisconnectAsync. The Send methods
        /// and the websocket friend calls go through it directly, so they belong after ConnectAsync
        /// has succeeded.
        /// </summary>
        internal WebsocketWrapper _ws;
        private readonly WebSocketSettings _webSocketSettings;
        /// <summary>
        /// Websocket state that outlives individual wrappers: the outgoing queue, sequence and
        /// reconnect numbers, the verbose-logging flag and the injected reconnect delay.
        /// </summary>
        private readonly WebsocketPersistent _wsPersistentState;

        /// <summary>
        /// Ring buffer of usage counters, sized by the builder's MaxMetricsBatchSize.
        /// </summary>
        private readonly CountersBuffer _counters;
        /// <summary>
        /// Null when the builder's emit interval is not positive; counters then go out only when
        /// EmitMetrics is called.
        /// </summary>
        private readonly System.Timers.Timer _counterMetricsEmitTimer;

        private readonly string _userAgentString;
        /// <summary>
        /// Extra name/value pairs added to every SessionStart that ReconnectAsync sends.
        /// </summary>
        private readonly Dictionary<string, string> _sessionFields;

        private readonly DeviceInfo _deviceInfo;
        
        public ClaimChangeHandler<SessionFlag> OnDisciplineAdded { get; set; }
        public ClaimChangeHandler<SessionFlag> OnDisciplineRemoved { get; set; }
        public ClaimChangeHandler<SessionFlag> OnRoleAdded { get; set; }
        public ClaimChangeHandler<SessionFlag> OnRoleRemoved { get; set; }
    
        public ClaimChangeHandler<string> OnScreenNameChange { get; set; }
    
        public ClaimChangeHandler<TimeSpan> OnTimeOffsetChange { get; set; }
        /// <summary>
        /// Changed only through ChangeNetworkStatus, which ignores unchanged values, so
        /// OnNetworkStatusChange fires once per real transition.
        /// </summary>
        public NetworkStatus Status { get; private set; } = NetworkStatus.Closed;

        /// <summary>
        /// Last rationale passed in by the websocket wrapper's disconnect callback; nothing in this
        /// class resets it on reconnect.
        /// </summary>
        public DisconnectRationale ClosedReason { get; private set; } = DisconnectRationale.None;
        
        /// <summary>
        /// Needs no current token, unlike the gated calls. It sends the builder's access key and
        /// device details, and UnpackTokenResponse then stores the returned token and updates
        /// ClientId.
        /// </summary>
        public async Task RegisterAsync(ResponseHandler<TokenResponse> success = null, ErrorHandler failure = null)
        {
            var request = new RegisterRequest(ClientId, _tokenHolder.AccessKey, _deviceInfo.DeviceType, _deviceInfo.OsPlatform, _deviceInfo.DeviceId, ClientVersion);
            var result = await CallApiAsync<TokenResponse>("/account/v1/external/token/register", request, failure);
            UnpackTokenResponse(result, success, failure);
        }

        public async Task AuthAsync(string authToken, string authType, ResponseHandler<TokenResponse> success = null, ErrorHandler failure = null)
        {
            // Auth is refused unless a token from an earlier register or login call is held.
            // Without a failure handler, InvokeFailure throws ServiceErrorException instead of
            // returning.
            if (_tokenHolder.Jwt == null)
            {
                InvokeFailure(new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized), failure,
                    new ErrorResponse((int) ServiceErrorCode.NO_CREDENTIALS, "Missing credentials"));
                return;
            }
            // Null, empty and whitespace-only tokens count as missing and are rejected with
            // BAD_INPUT before any request is sent.
            if (string.IsNullOrWhiteSpace(authToken))
            {
                InvokeFailure(new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest), failure,
                    new ErrorResponse((int)ServiceErrorCode.BAD_INPUT, "Missing required authorization token parameter."));
                return;
            }

            var request = new AuthRequest(authToken, authType);
            var result = await CallApiAsync<TokenResponse>("/account/v1/external/token/auth", request, failure);
            UnpackTokenResponse(result, success, failure);
        }

        public async Task RefreshAsync(ResponseHandler<TokenResponse> success = null, ErrorHandler failure = null)
        {
            // The refresh request sends no payload object.
            var result = await CallApiAsync<TokenResponse>("/account/v1/external/token/refresh", null, failure);
            UnpackTokenResponse(result, success, failure);
        }

        public async Task LoginAsync(string authToken, string authType, ResponseHandler<TokenResponse> success = null, ErrorHandler failure = null)
        {
            // Unlike RegisterAsync, login also passes the external auth token and its type along
            // with the access key and device details.
            var request = new LoginRequest(authToken, authType, _tokenHolder.AccessKey, _deviceInfo.DeviceType, _deviceInfo.OsPlatform, _deviceInfo.DeviceId, ClientVersion);
            var result = await CallApiAsync<TokenResponse>("/account/v1/external/token/login", request, failure);
            UnpackTokenResponse(result, success, failure);
        }
        
        /// <summary>
        /// Common end of every token call. A null response clears the held tokens without reporting
        /// anything here. A response lacking an access token clears them and reports
        /// REFRESH_REQUIRED. Otherwise the token is stored, ClientId takes the token's installation
        /// id, and any open websocket receives a Refresh command carrying the new token. Only then
        /// does the success handler run.
        /// </summary>
        private void UnpackTokenResponse(TokenResponse response, ResponseHandler<TokenResponse> success, ErrorHandler failure)
        {
            if (response?.AccessToken == null)
            {
                _tokenHolder.Update(null, null);
                // Only a non-null response with a missing token is reported as a failure at this
                // point.
                if (response != null)
                {
                    Logger.Error("Null JWT in response from Account service token call");
                    InvokeFailure(new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest), failure,
                        new ErrorResponse((int)ServiceErrorCode.REFRESH_REQUIRED, "Missing access token in auth response"));
                }
                return;
            }
            try
            {
                // Update may throw while decoding the token, and ClientId is read from the decoded
                // Jwt. Both sit inside the try, so a throw from either leaves ClientId unchanged
                // and reports INVALID_TOKEN.
                _tokenHolder.Update(response.AccessToken, response.AccountData);
                ClientId = _tokenHolder.Jwt.InstallationId;
            }
            catch (Exception e)
            {
                Logger.Error($"Exception decoding access token in auth response:  {e}");
                InvokeFailure(new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError), failure,
                    new ErrorResponse((int)ServiceErrorCode.INVALID_TOKEN, "Exception decoding access token in auth response", e));
                return;
            }

            if (_ws != null)
            {
                // Keeps the open websocket session on the new token without reconnecting.
                _ws.SendCommand(Commands.Refresh, new SessionUpdatePayload(response.AccessToken));
            }
            InvokeSuccess(response, success);
        }

        /// <summary>
        /// The three overloads differ only in game context: none, raw bytes, or an object
        /// serialized to JSON. This one delegates with no context, and the cast selects the byte[]
        /// overload.
        /// </summary>
        public async Task PurchaseCatalogAsync(List<PurchaseRequestDatum> purchaseRequestDetails, string idempotencyKey, ResponseHandler<PurchaseShopOfferingsResponse> success = null, ErrorHandler failure = null)
        {
            await PurchaseCatalogAsync(purchaseRequestDetails, idempotencyKey, (byte[]) null, success, failure);
        }
        
        public async Task PurchaseCatalogAsync(List<PurchaseRequestDatum> purchaseRequestDetails, string idempotencyKey, byte[] gameContext,
            ResponseHandler<PurchaseShopOfferingsResponse> success = null, ErrorHandler failure = null)
        {
            // The game context bytes and the idempotency key travel inside the purchase request
            // object.
            await SucceedOrFail("/commerce/v1/external/catalog/purchase",
                new PurchaseShopOfferingsRequest(purchaseRequestDetails, idempotencyKey, gameContext), success, failure);
        }
        
        public async Task PurchaseCatalogAsync<T>(List<PurchaseRequestDatum> purchaseRequestDetails, string idempotencyKey, T gameContext,
            ResponseHandler<PurchaseShopOfferingsResponse> success = null, ErrorHandler failure = null)
        {
            // The context object is turned into JSON bytes by Utils.ToJsonBytes and sent through
            // the byte[] overload.
            await PurchaseCatalogAsync(purchaseRequestDetails, idempotencyKey, Utils.ToJsonBytes(gameContext), success, failure);
        }
        
        public async Task GetPurchaseCountsAsync(BatchPurchaseCountsRequest request,
            ResponseHandler<BatchPurchaseCountsResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/shop/offerings/batch_purchase_counts", request, success, failure);
        }

        public async Task GetActiveShopOfferingsAsync(ResponseHandler<GetActiveShopOfferingsResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/shop/offerings/active", success, failure);
        }
        
        public async Task GetInvoiceStatusAsync(string invoiceId, ResponseHandler<GetInvoiceStatusResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/invoice/getStatus", new GetInvoiceRequest(invoiceId), success, failure);
        }

        public async Task GetWalletAsync(ResponseHandler<GetWalletResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/wallet/get", success, failure);
        }
        
        public async Task VerifyCouponsAsync(VerifyCouponsRequest request, ResponseHandler<VerifyCouponsResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/ccr/verify", request, success, failure);
        }

        public async Task RedeemCouponsAsync(RedeemCouponsRequest request, ResponseHandler<RedeemCouponsResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/ccr/redeem", request, success, failure);
        }
       
        public async Task GetConfigDocumentAsync(string docId, string ifNewerThanVersion, ResponseHandler<ConfigDocumentGetResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/config/v1/external/configdocument/get", new ConfigDocumentGetRequest(docId, ifNewerThanVersion), success, failure);
        }

        public async Task GetConfigDocumentsAsync(IEnumerable<ConfigDocumentGetRequest> docRequests, ResponseHandler<ConfigDocumentGetMultipleResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/config/v1/external/configdocument/getMultiple", new ConfigDocumentGetMultipleRequest(docRequests), success, failure);
        }

        public async Task ListClientVersionsResponseAsync(ResponseHandler<ListClientVersionsResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/config/v1/external/clientversions/list", success, failure);
        }

        /// <summary>
        /// Adds a timestamped entry to the ring buffer; it is sent with the next batch from
        /// EmitMetrics.
        /// </summary>
        public void IncrementMetric(string name, string info) => _counters.Add(name, info);

        /// <summary>
        /// Posts the buffered counters as one batch, tagged with the best-fit game id and device
        /// type. Without a valid current token it records net.api.jwt.invalid instead of sending,
        /// and an empty buffer sends nothing. On HTTP failure the whole batch, including any
        /// synthetic marker entries, goes back into the buffer and a net.api.http.failure counter
        /// is added, so the entries are sent again with the next emit.
        /// </summary>
        public async Task EmitMetrics()
        {
            // The lambda serves as the failure handler, so JwtIsInvalid reports through it instead
            // of throwing; the timer's async handler has no caller to catch an exception.
            if (JwtIsInvalid((_, response, error) => {
                var message = error.FirstError.message;
                Logger.Error("Incrementing metric: \"net.api.jwt.invalid\", with message: \"" + message + "\"");
                _counters.Add("net.api.jwt.invalid", "Got error response: " + message);
            }))
            {
                return;
            }
            // Cutoff resets the pending count, so counters added from here on belong to the next
            // batch.
            var metricsBatch = _counters.Cutoff();
            if (metricsBatch.Length == 0) return;
            
            // Called only once a batch will actually be sent, because it can consume the
            // remembered last game id.
            var gameId = DetermineBestFitGameId();
            await CallApiAsync("/user/v1/external/metrics/emit", new Counters(gameId, _deviceInfo.DeviceType, metricsBatch), (_, response, error) =>
            {
                _counters.Restore(metricsBatch);
                var message = error.FirstError.message;
                Logger.Error("Incrementing metric: \"net.api.http.failure\", with message: \"" + message + "\"");
                _counters.Add("net.api.http.failure", "Got error response: " + message);
            });
        }
        
        /// <summary>
        /// Request body of the emit call. The Newtonsoft JsonProperty attribute sends the counter
        /// array under the name metrics.
        /// </summary>
        internal class Counters
        {
            public readonly string gameId;
            public readonly string deviceType;
            [Newtonsoft.Json.JsonProperty("metrics")]
            public readonly Counter[] counters;

            public Counters(string gameId, string deviceType, Counter[] counters)
            {
                this.gameId = gameId;
                this.deviceType = deviceType;
                this.counters = counters;
            }
        }
        
        /// <summary>
        /// One counter entry. The parameterless constructor makes the empty slots the ring buffer
        /// starts with, and their null name marks them as never written.
        /// </summary>
        internal class Counter
        {
            public string name;
            public string info;
            public long timestamp;
            
            public Counter() : this(null, null, 0L) { }

            public Counter(string name, string info, long timestamp)
            {
                this.name = name;
                this.info = info;
                this.timestamp = timestamp;
            }
        }
        
        
        /// <summary>
        /// Fixed-size ring buffer of counters, written by callers, the message interceptor and the
        /// timer path, so every access takes _lock. _bufferIdx is the next slot to write.
        /// _newMetrics counts writes since the last Cutoff and can exceed the buffer length once
        /// older entries have been overwritten.
        /// </summary>
        internal class CountersBuffer
        {
            private readonly Client _sdk;
            private readonly Counter[] _buffer;
            private int _bufferIdx;
            private int _newMetrics;
            private readonly object _lock = new object();

            public CountersBuffer(Client sdk, int size)
            {
                // Sizes below 1 become 1, so InsertMetric always has a slot to write.
                size = size > 1 ? size : 1;
                _sdk = sdk;
                _buffer = new Counter[size];
                _bufferIdx = 0;
                _newMetrics = 0;
                for (var i = 0; i < size; i++)
                {
                    // Slots are allocated once and reused. InsertMetric overwrites their fields
                    // rather than replacing the objects, which is why Cutoff and Restore work on
                    // copies of the values.
                    _buffer[i] = new Counter();
                }
            }

            public void Add(string name, string info)
            {
                // The timestamp comes from estimated server time and is taken before the lock. It
                // is 0 while no server time is known.
                var now = MillisecondsSinceEpoch();
                // Info longer than 256 characters is cut to its first 256. Null info stays null
                // here and becomes an empty string in InsertMetric.
                if (info != null && info.Length > 256)
                {
                    info = info.Substring(0, 256);
                }
                lock (_lock)
                {
                    InsertMetric(name, info, now);
                }
            }

            /// <summary>
            /// Returns the pending counters oldest first and resets the pending count. It walks
            /// back from the newest slot down to index 0, then from the end down to _bufferIdx,
            /// pushing copies onto a stack; ToArray then reverses them into write order. Example
            /// with 4 slots and 6 writes: _bufferIdx is 2 and 2 entries were lost. The walks visit
            /// slots 1, 0, 3, 2, yielding writes 3, 4, 5, 6, followed by the overwritten marker
            /// that was pushed first.
            /// </summary>
            public Counter[] Cutoff()
            {
                lock (_lock)
                {
                    if (_newMetrics == 0)
                    {
                        return Array.Empty<Counter>();
                    }
                    var batch = new Stack<Counter>();
                    // More writes than slots means the oldest entries were overwritten. A
                    // synthetic counter reports how many, and the pending count is clamped to what
                    // the buffer can hold.
                    if (_newMetrics > _buffer.Length)
                    {
                        var count = _newMetrics - _buffer.Length;
                        batch.Push(new Counter("net.api.metrics.overwritten",
                            $"{count} metrics entries lost", MillisecondsSinceEpoch()));
                        _newMetrics = _buffer.Length;
                    }
                    for (var i = _bufferIdx - 1; i >= 0 && _newMetrics > 0; i--, _newMetrics--)
                    {
                        var counter = _buffer[i];
                        // A null name marks a slot never written since construction, and the walk
                        // in this direction stops there.
                        if (counter.name == null)
                        {
                            break;
                        }
                        batch.Push(new Counter(counter.name, counter.info, counter.timestamp));
                    }
                    for (var i = _buffer.Length - 1; i >= _bufferIdx && _newMetrics > 0; i--, _newMetrics--)
                    {
                        var counter = _buffer[i];
                        if (counter.name == null)
                        {
                            break;
                        }
                        batch.Push(new Counter(counter.name, counter.info, counter.timestamp));
                    }
                    // Pending writes left after both walks were not found in the buffer. A marker
                    // counter reports their number, and the count is zeroed so they are not
                    // reported again. Being pushed last, this marker comes first in the returned
                    // array.
                    if (_newMetrics > 0)
                    {
                        batch.Push(new Counter("net.api.error.impl.cutoff",
                            $"{_newMetrics} metrics entries missed?", MillisecondsSinceEpoch()));
                        _newMetrics = 0;
                    }
                    return batch.ToArray();
                }
            }
            
            /// <summary>
            /// Re-inserts a failed batch through InsertMetric, keeping the original timestamps.
            /// Each entry raises the pending count, so if pending writes then exceed the buffer
            /// length, the oldest are overwritten and the next Cutoff reports them as lost.
            /// </summary>
            public void Restore(Counter[] batch)
            {
                lock (_lock)
                {
                    foreach (var counter in batch)
                    {
                        InsertMetric(counter.name, counter.info, counter.timestamp);
                    }
                }
            }

            /// <summary>
            /// Converts the client's websocket-derived server time to Unix milliseconds, or 0 when
            /// that time is unknown.
            /// </summary>
            private long MillisecondsSinceEpoch()
            {
                var time = _sdk.CurrentServerTime;
                return time.HasValue ? (long) (time.Value - DateTime.UnixEpoch).TotalMilliseconds : 0L;
            }

            /// <summary>
            /// The caller must hold _lock. It writes into the slot at _bufferIdx and advances the
            /// index, wrapping to 0 at the end. A null name is replaced by
            /// net.api.error.metric.nameless, so only never-written slots keep a null name.
            /// </summary>
            private void InsertMetric(string name, string info, long timestamp)
            {
                _newMetrics++;
                var counter = _buffer[_bufferIdx++];
                if (_bufferIdx >= _buffer.Length)
                {
                    _bufferIdx = 0;
                }
                counter.name = name ?? "net.api.error.metric.nameless";
                counter.info = info ?? "";
                counter.timestamp = timestamp;
            }
        }

        /// <summary>
        /// Returns true and reports BAD_INPUT when the external token is null or empty. With no
        /// failure handler nothing is reported or thrown, and the calling method simply returns.
        /// </summary>
        private bool InvalidExternalToken(string externalToken, ErrorHandler failure)
        {
            if (!string.IsNullOrEmpty(externalToken)) return false;
            BadInputFailure(failure, "externalToken is required");
            return true;
        }

        public async Task RemoveFriendAsync(string externalToken, string dorbevioAccountGuid,
            ResponseHandler<RemoveFriendResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            // The response body is not used; any non-null result gives the caller a new, empty
            // RemoveFriendResponse.
            await SucceedOrFail<object>("/user/v1/external/friend/friendships/remove",
                new FriendAction(externalToken, dorbevioAccountGuid),
                (sdk, _) => { success?.Invoke(sdk, new RemoveFriendResponse()); },
                failure);
        }

        public async Task GetAllFriendRequestsAsync(string externalToken,
            ResponseHandler<GetAllFriendRequestsResponse> success = null,
            ErrorHandler failure = null)
        {
            // Sends null as the profile key list.
            await GetAllFriendRequestsAsync(externalToken, null, success, failure);
        }

        public async Task GetAllFriendRequestsAsync(string externalToken,
            List<string> profileKeys,
            ResponseHandler<GetAllFriendRequestsResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            await SucceedOrFail("/user/v1/external/friend/friend-requests/all",
                new GetAllFriendRequestsRequest(externalToken, profileKeys), success, failure);
        }

        public async Task AcceptFriendRequestAsync(string externalToken, string dorbevioAccountGuid,
            List<string> profileKeys,
            ResponseHandler<FriendOperationResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            await SucceedOrFail("/user/v1/external/friend/friend-requests/accept",
                new FriendAcceptedRequest(externalToken, dorbevioAccountGuid, profileKeys), success, failure);
        }

        public async Task BlockFriendRequestAsync(string externalToken, string dorbevioAccountGuid,
            ResponseHandler<FriendOperationResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            await SucceedOrFail("/user/v1/external/friend/friend-requests/block",
                new FriendAction(externalToken, dorbevioAccountGuid), success, failure);
        }

        public async Task RejectFriendRequestAsync(string externalToken, string dorbevioAccountGuid,
            ResponseHandler<FriendOperationResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            await SucceedOrFail("/user/v1/external/friend/friend-requests/reject",
                new FriendAction(externalToken, dorbevioAccountGuid), success, failure);
        }

        public async Task SendFriendRequestAsync(string externalToken, string dorbevioAccountGuid, string dorbevioScreenName,
            List<string> profileKeys,
            ResponseHandler<FriendOperationResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            await SucceedOrFail(
                "/user/v1/external/friend/friend-requests/send", new NamedFriendAction(externalToken,
                    dorbevioAccountGuid, dorbevioScreenName, profileKeys), success, failure);
        }

        public async Task GetAllBlockedAsync(string externalToken,
            ResponseHandler<GetAllBlockedResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            await SucceedOrFail("/user/v1/external/friend/blocked",
                new SelfAction(externalToken), success, failure);
        }

        public async Task UnblockUserAsync(string externalToken, string dorbevioAccountGuid,
            ResponseHandler<UnblockUserResponse> success = null,
            ErrorHandler failure = null)
        {
            if (InvalidExternalToken(externalToken, failure)) return;
            // The token check is done here because the bool CallApiAsync overload, unlike
            // SucceedOrFail, does not perform one.
            if (JwtIsInvalid(failure)) return;
            // Any non-null decoded body counts as success, and the success handler then receives a
            // new, empty UnblockUserResponse.
            if (await CallApiAsync("/user/v1/external/friend/blocked/unblock",
                new FriendAction(externalToken, dorbevioAccountGuid), failure))
            {
                InvokeSuccess(new UnblockUserResponse(), success);
            }
        }

        /// <summary>
        /// Supplies the current game id for metrics. The constructor sets it to read
        /// _currentGameId, and callers may replace it.
        /// </summary>
        public GameIdProvider CurrentGameId { get; set; }

        /// <summary>
        /// Picks the game id sent with a metrics batch. A real id is returned and remembered. When
        /// the provider gives an empty id or none, the remembered id is returned once and then
        /// forgotten. Example: the provider returns g1, then none, then none; the results are g1,
        /// g1, none.
        /// </summary>
        private string DetermineBestFitGameId()
        {
            // The provider delegate is called without a null check, so CurrentGameId must stay
            // assigned.
            var gameId = CurrentGameId();
            if (string.IsNullOrEmpty(gameId) || NoGameId.Equals(gameId))
            {
                gameId = _lastReadGameId;
                _lastReadGameId = NoGameId;
            }
            else
            {
                _lastReadGameId = gameId;
            }
            return gameId;
        }

        public async Task JoinGameAsync(string ticket, ResponseHandler<JoinGameResponse> success = null, ErrorHandler failure = null)
        {
            // Wraps the ticket in a JoinGameRequest whose second argument is null.
            await JoinGameAsync(new JoinGameRequest(ticket, null), success, failure);
        }

        public async Task JoinGameAsync(JoinGameRequest request, ResponseHandler<JoinGameResponse> success = null, ErrorHandler failure = null)
        {
            // Uses the ungated CallApiAsync, so no local token check is made before joining.
            var result = await CallApiAsync<JoinGameResponse>("/gameserver/v1/external/game/join", request, failure);
            // With no result, the stored game id and message count are left as they were.
            if (result == null) return;
            // Stored before the success handler runs, so metrics and the handler both see the new
            // game; the message count restarts at zero for sampling.
            _currentGameId = result.gameId;
            _gameMessageCount = 0;
            InvokeSuccess(result, success);
        }

        public async Task GetServiceInfoAsync(ResponseHandler<ServiceInfoResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/gameserver/v1/external/service/info", success, failure);
        }
        
        /// <summary>
        /// Runs before the user's OnPlayerMessage handler. The count is incremented before the
        /// modulo, so a net.api.rx.game.msg counter is added on the 1st, 21st, 41st and later such
        /// messages after a join. Any timers in the message are then passed to Timers.SetTimers.
        /// </summary>
        private void PlayerMessageInterceptor(IClient sdk, PlayerMessage message)
        {
            if (++_gameMessageCount % 20 == 1) sdk.IncrementMetric("net.api.rx.game.msg", $"{_gameMessageCount}");
            // Errors from SetTimers are logged and counted but not rethrown, so the user handler
            // combined after this one still runs.
            try
            {
                if (message != null && message.timers != null)
                {
                    Timers.SetTimers(message.timers);
                }
            }
            catch (Exception e)
            {
                sdk.Logger.Error("Exception in message interceptor: " + e);
                sdk.IncrementMetric("net.api.exception.settimers", e.Message);
            }
        }
        
        public async Task GetProgressionsAsync(GetProgressionsRequest request, ResponseHandler<GetProgressionsResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/progressions/get", request, success, failure);
        }
        
        public async Task GetInventoryAsync(ResponseHandler<GetInventoryResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/inventory/get", success, failure);
        }

        public async Task ListCollectionsAsync(ResponseHandler<ListCollectionsResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/list", success, failure);
        }

        public async Task GetCollectionDetailsAsync(ResponseHandler<CollectionDetailsResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/all", success, failure);
        }

        /// <summary>
        /// The dictionary of collection ids to version numbers is sent whole in the request.
        /// </summary>
        public async Task GetUpdatedCollectionDetailsAsync(Dictionary<string, long> collectionIdsAndVersions,
            ResponseHandler<CollectionDetailsResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/onlyUpdated",
                new ListUpdatedCollectionsRequest(collectionIdsAndVersions), success, failure);
        }

        public async Task GetCollectionAsync(string collectionId, ResponseHandler<GetCollectionResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/get", new GetCollectionRequest(collectionId), success,
                failure);
        }


        public async Task GetCollectionsAsync(IList<string> collectionIds,
            ResponseHandler<CollectionDetailsResponse> success,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/batch", new BatchCollectionsRequest(collectionIds),
                success, failure);
        }

        public async Task DeleteCollectionAsync(string collectionId,
            ResponseHandler<CollectionResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/delete", new DeleteCollectionRequest(collectionId),
                success, failure);
        }

        public async Task CreateCollectionAsync(CreateCollectionRequest request,
            ResponseHandler<CollectionResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/create", request, success, failure);
        }

        public async Task UpdateCollectionAsync(UpdateCollectionRequest request,
            ResponseHandler<CollectionResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/collections/update", request, success, failure);
        }

        public async Task GetCardDexDataAsync(ResponseHandler<CardDexResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/carddex/getCardDexData", success, failure);
        }

        public async Task SetCardDexViewedAsync(CardDexViewedRequest request, ResponseHandler<CardDexViewedResponse> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/carddex/setCardDexViewed", request, success, failure);
        }

        public async Task ReadScoresAsync(ReadScores request, ResponseHandler<LeaderboardEntries> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/user/v1/external/leaderboards/readScores", request, success, failure);
        }

        public async Task ReadPlayerScoresAsync(ReadScoresForPlayers request, ResponseHandler<LeaderboardEntries> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/user/v1/external/leaderboards/readPlayerScores", request, success, failure);
        }

        public async Task ReadScoresByRangeAsync(ReadScoresByRange request, ResponseHandler<LeaderboardEntries> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/user/v1/external/leaderboards/readScoresByRange", request, success, failure);
        }

        /// <summary>
        /// Takes the same request type as ReadScoresByRangeAsync but decodes a single
        /// LeaderboardEntry.
        /// </summary>
        public async Task ReadArchivedScoreAsync(ReadScoresByRange request, ResponseHandler<LeaderboardEntry> success = null, ErrorHandler failure = null)
        {
            await SucceedOrFail("/user/v1/external/leaderboards/readArchivedScore", request, success, failure);
        }

        /// <summary>
        /// Handler properties for websocket messages. The lambdas built in
        /// CreateMessageHandlerMapping read them each time a frame arrives.
        /// </summary>
        public MessageHandler<ErrorMessage> OnErrorMessage { get; set; }
        
        public MessageHandler<GlobalMessage> OnGlobalMessage { get; set; }

        public MessageHandler<CancellationToken> OnCancellationToken { get; set; }

        public MessageHandler<MatchmakingCancelled> OnMatchmakingCancelled { get; set; }

        public MessageHandler<MatchmakingDenied> OnMatchmakingDenied { get; set; }

        public MessageHandler<JoinGame> OnJoinGame { get; set; }

        public MessageHandler<PlayerMessage> OnPlayerMessage { get; set; }

        public MessageHandler<DirectMatchInvitation> OnDirectMatchInvitation { get; set; }

        public MessageHandler<SignedMatchContext> OnSignedMatchContext { get; set; }

        public MessageHandler<QueryMessage> OnQueryMessage { get; set; }

        public MessageHandler<PingPayload> OnPing { get; set; }

        public MessageHandler<SessionUpdatePayload> OnSessionUpdate { get; set; }

        public MessageHandler<GetAllFriendsResponse> OnGetAllFriendsResponse { get; set; }

        public MessageHandler<FriendRequestReceivedNotification> OnFriendRequestReceived { get; set; }

        public MessageHandler<FriendRequestAcceptedNotification> OnFriendRequestAccepted { get; set; }

        public MessageHandler<FriendRequestRejectedNotification> OnFriendRequestRejected { get; set; }

        public MessageHandler<FriendOnlineStatusNotification> OnFriendOnlineStatus { get; set; }

        public MessageHandler<FriendRemovedNotification> OnFriendRemoved { get; set; }

        public MessageHandler<ConfigDocNotification> OnConfigDocNotification { get; set; }

        /// <summary>
        /// These send methods write straight to the current websocket wrapper and return without
        /// waiting for any reply.
        /// </summary>
        public void SendPing(string message) => _ws.SendCommand(Commands.Ping, new PingPayload(message));

        private void SendSessionStart(SessionStart message) => _ws.SendCommand(Commands.SessionStart, message);
        public void SendBeginMatchmaking(long transactionId = 0, byte[] context = null) => _ws.SendCommand(Commands.BeginMatchmaking, new BeginMatchmaking(transactionId, context));

        public void SendCancelMatchmaking(long transactionId = 0) => _ws.SendCommand(Commands.CancelMatchmaking, new CancelMatchmaking(transactionId));

        public void SendGameMessage(GameMessage message) => _ws.SendCommand(Commands.GameMessage, message);

        public void SendCancelDirectMatch(CancelDirectMatch message) => _ws.SendCommand(Commands.CancelDirectMatch, message);

        public void SendProposeDirectMatch(ProposeDirectMatch message) => _ws.SendCommand(Commands.ProposeDirectMatch, message);

        public void SendAcceptDirectMatch(AcceptDirectMatch message) => _ws.SendCommand(Commands.AcceptDirectMatch, message);

        /// <summary>
        /// Unlike the other friend calls, GetAllFriends and GetFriendOnlineStatus go over the
        /// websocket rather than HTTP.
        /// </summary>
        public void GetAllFriends(string externalToken, List<string> profileKeys) => _ws.SendCommand(Commands.GetAllFriendsRequest, new GetAllFriendsRequest(externalToken, profileKeys));

        /// <summary>
        /// The one-argument form sends a null external id.
        /// </summary>
        public void GetFriendOnlineStatus(string dorbevioAccountGuid) => _ws.SendCommand(Commands.GetFriendOnlineStatusRequest, new GetFriendOnlineStatusRequest(dorbevioAccountGuid, null));

        public void GetFriendOnlineStatus(string dorbevioAccountGuid, string externalId) => _ws.SendCommand(Commands.GetFriendOnlineStatusRequest, new GetFriendOnlineStatusRequest(dorbevioAccountGuid, externalId));

        /// <summary>
        /// Entry point the websocket wrapper calls for each received frame. Frames with no payload
        /// type header, or with a type that has no mapping, are logged and dropped. Otherwise the
        /// mapped action decodes the buffer according to the frame's content type.
        /// </summary>
        private void Dispatch(ref StompFrame frame, ReusableBuffer buffer)
        {
            if (frame.Payload == null)
            {
                Logger.Error("ERROR: payload type header not found");
                return;
            }

            _handlers.TryGetValue(frame.Payload, out var handler);
            if (handler == null)
            {
                Logger.Error("Warning: unknown message type " + frame.Payload);
                return;
            }
            
            if (_wsPersistentState.EnableVerboseLogging)
            {
                Logger.Log("Forwarding message " + frame.Payload);
            }
            
            handler(frame.ContentType, buffer);
        }

        /// <summary>
        /// Decodes the buffer into T and calls the handler. Decode and handler exceptions are
        /// logged rather than propagated, so one bad message does not break dispatch. With no
        /// handler, the message is decoded only when logging is verbose, and only to be logged. The
        /// verbose argument forces logging for this message type regardless of the persistent
        /// setting.
        /// </summary>
        private void ForwardMessage<T>(string contentType, ReusableBuffer buffer, MessageHandler<T> handler, bool verbose = false) where T : class
        {
            if (handler == null)
            {
                if (verbose || _wsPersistentState.EnableVerboseLogging)
                {
                    try
                    {
                        Logger.Log("No handler set for message type " + CodecUtil.Deserialize<T>(contentType, buffer));
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"Couldn't deserialize unhandled message to determine payload type due to " + e);
                    }
                }
                return;
            }
            T result;
            try
            {
                result = CodecUtil.Deserialize<T>(contentType, buffer);
            }
            catch (Exception e)
            {
                Logger.Error($"Couldn't deserialize message due to " + e);
                return;
            }

            if (verbose || _wsPersistentState.EnableVerboseLogging)
            {
                Logger.Log($"Handling message with payload {result}");
            }
            
            try
            {
                // For a combined delegate, an exception stops the rest of the invocation list,
                // which is why the interceptors catch their own errors.
                handler(this, result);
            }
            catch (Exception e)
            {
                Logger.Error($"Exception in {result} message handler: {e}");
            }
        }

        /// <summary>
        /// Unlike other message types, error messages are always decoded and their text logged,
        /// even when no handler is set.
        /// </summary>
        private void ForwardErrorMessage(string contentType, ReusableBuffer buffer, MessageHandler<ErrorMessage> handler)
        {
            ErrorMessage message;
            try
            {
                message = CodecUtil.Deserialize<ErrorMessage>(contentType, buffer);
            }
            catch (Exception e)
            {
                Logger.Error($"Couldn't deserialize websocket error due to " + e);
                return;
            }
            Logger.Error($"Got an error message: " + message.message);
            if (handler != null)
            {
                try
                {
                    handler(this, message);
                }
                catch (Exception e)
                {
                    Logger.Error($"Exception in error handler: " + e);
                }
            }
        }
        
        /// <summary>
        /// Replaces the held access token with the one the server pushed, keeping the existing
        /// account data. It runs before the user's OnSessionUpdate handler.
        /// </summary>
        private void SessionUpdateInterceptor(IClient client, SessionUpdatePayload message)
        {
            try
            {
                _tokenHolder.Update(message.Token, _tokenHolder.AccountData);
            }
            catch (Exception e)
            {
                client?.Logger.Error($"Exception in access token update: " + e);
            }
        }

        /// <summary>
        /// Keys are type names compared with each frame's payload header. Each lambda reads its
        /// handler property when a message arrives, so handlers set any time after construction are
        /// used. Interceptors are combined in front of the user handler with +. If the user handler
        /// is null, the combination is just the interceptor, so session updates and player messages
        /// are always decoded. Global messages are always logged.
        /// </summary>
        private Dictionary<string, Action<string, ReusableBuffer>> CreateMessageHandlerMapping() => new Dictionary<string, Action<string, ReusableBuffer>>
        {
            { nameof(GlobalMessage), (contentType, buffer) => ForwardMessage(contentType, buffer, OnGlobalMessage, true) },
            { nameof(ErrorMessage), (contentType, buffer) => ForwardErrorMessage(contentType, buffer, OnErrorMessage) },
            { nameof(PingPayload), (contentType, buffer) => ForwardMessage(contentType, buffer, OnPing) },
            { nameof(SessionUpdatePayload), (contentType, buffer) => ForwardMessage(contentType, buffer, SessionUpdateInterceptor + OnSessionUpdate) },
            { nameof(JoinGame), (contentType, buffer) => ForwardMessage(contentType, buffer, OnJoinGame) },
            { nameof(CancellationToken), (contentType, buffer) => ForwardMessage(contentType, buffer, OnCancellationToken) },
            { nameof(MatchmakingCancelled), (contentType, buffer) => ForwardMessage(contentType, buffer, OnMatchmakingCancelled) },
            { nameof(MatchmakingDenied), (contentType, buffer) => ForwardMessage(contentType, buffer, OnMatchmakingDenied) },
            { nameof(QueryMessage), (contentType, buffer) => ForwardMessage(contentType, buffer, OnQueryMessage) },
            { nameof(PlayerMessage), (contentType, buffer) => ForwardMessage(contentType, buffer, PlayerMessageInterceptor + OnPlayerMessage) },
            { nameof(DirectMatchInvitation), (contentType, buffer) => ForwardMessage(contentType, buffer, OnDirectMatchInvitation) },
            { nameof(SignedMatchContext), (contentType, buffer) => ForwardMessage(contentType, buffer, OnSignedMatchContext) },
            { nameof(FriendRequestReceivedNotification), (contentType, buffer) => ForwardMessage(contentType, buffer, OnFriendRequestReceived) },
            { nameof(FriendRequestAcceptedNotification), (contentType, buffer) => ForwardMessage(contentType, buffer, OnFriendRequestAccepted) },
            { nameof(FriendRequestRejectedNotification), (contentType, buffer) => ForwardMessage(contentType, buffer, OnFriendRequestRejected) },
            { nameof(FriendOnlineStatusNotification), (contentType, buffer) => ForwardMessage(contentType, buffer, OnFriendOnlineStatus) },
            { nameof(FriendRemovedNotification), (contentType, buffer) => ForwardMessage(contentType, buffer, OnFriendRemoved) },
            { nameof(GetAllFriendsResponse), (contentType, buffer) => ForwardMessage(contentType, buffer, OnGetAllFriendsResponse) },
            { nameof(ConfigDocNotification), (contentType, buffer) => ForwardMessage(contentType, buffer, OnConfigDocNotification ) }
        };

        public async Task GetTCGOMigrationStatusAsync(ResponseHandler<TCGOMigrationStatusResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/tcgo/getStatus", success, failure);
        }

        public async Task StartTCGOMigrationAsync(bool dryRun,
            ResponseHandler<TCGOMigrationResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/commerce/v1/external/tcgo/migrate", new TCGOMigrationRequest(dryRun), success, failure);
        }

        public async Task GetProfileDataAsync(string key,
            ResponseHandler<ProfileDataGetResponse> success = null,
            ErrorHandler failure = null)
        {
            // A single key is sent as a one-element list through the list overload.
            await GetProfileDataAsync(new List<string> { key }, success, failure);
        }

        public async Task GetProfileDataAsync(List<string> keys,
            ResponseHandler<ProfileDataGetResponse> success = null,
            ErrorHandler failure = null)
        {
            // The request carries the account id of the currently held token.
            await SucceedOrFail("/user/v1/external/profile/get", new ProfileDataGetRequest(AccountId, keys), success, failure);
        }

        public async Task GetAllProfileDataAsync(ResponseHandler<ProfileDataGetResponse> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail("/user/v1/external/profile/getAll", new ProfileDataGetAllRequest(AccountId), success, failure);
        }

        /// <summary>
        /// Serializes the context object to JSON bytes and goes through QueryAsync, so the
        /// sequential setting applies.
        /// </summary>
        public async Task QueryAsyncWithJsonContext<T>(string queryId, T gameContext,
            ResponseHandler<QueryResponse> success = null,
            ErrorHandler failure = null)
        {
            await QueryAsync(queryId, Utils.ToJsonBytes(gameContext), success, failure);
        }

        public async Task QueryAsync(string queryId, byte[] gameContext,
            ResponseHandler<QueryResponse> success = null,
            ErrorHandler failure = null)
        {
            // In sequential mode the token is checked before queuing, so a query without valid
            // credentials never enters the queue; direct mode checks inside SucceedOrFail.
            if (_sequentialQueries)
            {
                if (!JwtIsInvalid(failure))
                {
                    // Awaiting here makes QueryAsync finish only after the queries queued earlier
                    // and this one have run their callbacks.
                    await DoSequentialQueries(queryId, gameContext, success, failure);
                }
            }
            else
            {
                await QueryAsyncDirect(queryId, gameContext, success, failure);
            }
        }

        private async Task QueryAsyncDirect(string queryId, byte[] gameContext,
            ResponseHandler<QueryResponse> success,
            ErrorHandler failure)
        {
            await SucceedOrFail("/gameserver/v1/external/query", new QueryRequest(queryId, gameContext), success, failure);
        }

        /// <summary>
        /// Enqueues the query, then tries to start whatever is at the head. If another query is
        /// already running, TryInitiateQuery on it is a no-op. The returned task completes when
        /// this query's callback has run, whether it succeeded or failed; a failure with no
        /// handler faults it.
        /// </summary>
        private Task DoSequentialQueries(string queryId, byte[] gameContext,
            ResponseHandler<QueryResponse> success,
            ErrorHandler failure)
        {
            // Wraps the caller's handlers so that finishing this query advances the queue.
            var query = new SequentialQuery(queryId, gameContext, success, failure, this);
            _sequence.Enqueue(query);
            if (_sequence.TryPeek(out var nextInSequence))
            {
                nextInSequence.TryInitiateQuery(this);
            }
            return query.Task;
        }

        /// <summary>
        /// Called from a finished query's callback. It removes the head, which is the query that
        /// just completed, and starts the new head if there is one.
        /// </summary>
        private void QueryNextInSequence()
        {
            _sequence.TryDequeue(out _);
            if (_sequence.TryPeek(out var nextInSequence))
            {
                nextInSequence.TryInitiateQuery(this);
            }
        }

        public async Task GetUserDataAsync(string key,
            ResponseHandler<DataStoreItem> success = null,
            ErrorHandler failure = null)
        {
            await SucceedOrFail<DataStoreGetResponse>(
                "/user/v1/external/data/get", 
                new DataStoreGetRequest(key),
                (_, result) =>
                {
                    // Converts the raw data-store response into a DataStoreItem; a null result
                    // calls no handler.
                    InvokeSuccess(result?.ToDataStoreItem(), success);
                },
                failure);
        }

        public async Task SaveUserDataAsync(DataStoreItem item,
            ResponseHandler<DataStoreItem> success = null,
            ErrorHandler failure = null)
        {
            // The item's version is sent with the save. The returned item is built from the
            // response plus the data that was sent, which is passed to ToDataStoreItem.
            await SucceedOrFail<DataStorePutResponse>( 
                "/user/v1/external/data/save", 
                new DataStoreSaveRequest(item.key, item.data, item.version),
                (_, result) => InvokeSuccess(result?.ToDataStoreItem(item.data), success),
                failure);
        }

        public async Task OverWriteUserData(DataStoreItem item,
            ResponseHandler<DataStoreItem> success = null,
            ErrorHandler failure = null)
        {
            // Same flow as SaveUserDataAsync, but the request carries no version.
            await SucceedOrFail<DataStorePutResponse>( 
                "/user/v1/external/data/overwrite", 
                new DataStoreOverwriteRequest(item.key, item.data),
                (_, result) => InvokeSuccess(result?.ToDataStoreItem(item.data), success),
                failure);
        }

        /// <summary>
        /// These values come from the token holder and change whenever a new token is stored.
        /// </summary>
        public string AccountId => _tokenHolder.AccountId;
        public string App => _tokenHolder.App;
        public StudioJwt StudioAccessToken => _tokenHolder.Jwt;
        public string CurrentRegion => _router.CurrentRegion;

        /// <summary>
        /// Estimates server time from the epoch milliseconds the websocket recorded plus the
        /// stopwatch time since then, returned as UTC. It is null while there is no websocket or it
        /// has no stopwatch yet. Example: 1,000,000 ms recorded and 2,500 ms elapsed give 1,002,500
        /// ms after the Unix epoch.
        /// </summary>
        public DateTime? CurrentServerTime
        {
            get
            {
                if (_ws?.ServerTimeStopwatch == null) return null;
                var millis = _ws.ServerTimeEpochMillis + _ws.ServerTimeStopwatch.ElapsedMilliseconds;
                var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(millis);
                return dateTimeOffset.UtcDateTime;
            }
        }

        public ServerTimeAvailable serverTimeAvailable { get; set; }
        public string PlatformSessionId => StudioAccessToken?.PlaySessionId;
        /// <summary>
        /// Property pattern: false when no websocket exists or the websocket reports that it is not
        /// connected.
        /// </summary>
        public bool IsConnected => _ws is { IsConnected: true };
        /// <summary>
        /// Set at construction, then replaced by the installation id of each token unpacked by a
        /// token call.
        /// </summary>
        public string ClientId { get; private set; }
        public string ClientVersion { get; }

        /// <summary>
        /// Zero when no token is held or the token carries no offset.
        /// </summary>
        public TimeSpan TimeTravelOffset => StudioAccessToken?.TimeOffset ?? TimeSpan.Zero;

        public NetworkStatusChangeHandler OnNetworkStatusChange { get; set; }

        public DisconnectRationaleHandler OnDisconnect { get; set; }

        public IClientLogger Logger { get; }

        /// <summary>
        /// Logger is set first because the HTTP layer and the websocket wrappers are given it, and
        /// the token holder, error router and counters all receive this partly built client. A null
        /// clientId throws InvalidOperationException. Missing logger, pool and REST settings fall
        /// back to defaults. A positive EmitMetricsIntervalSec starts a repeating timer with that
        /// many seconds as its interval; for example, 30 gives 30000 ms.
        /// </summary>
        internal Client(ClientBuilder builder, string clientId)
        {
            Logger = builder.Logger ?? new ClientConsoleLogger();
            BufferPool.Init(builder.PoolSettings ?? new BufferPoolSettings());
            ClientId = clientId ?? throw new InvalidOperationException("clientId is required");
            ClientVersion = builder.ClientVersion;
            _userAgentString = builder.UserAgentString();
            _sessionFields = builder.SessionFields;
            _deviceInfo = builder.DeviceInfo;
            _tokenHolder = new TokenHolder(builder.AccessKey, this);
            _router = new HttpRouter(builder.SelectedStage);
            // The serializer format is chosen once, and the same codec goes to the HTTP layer and
            // to every websocket wrapper.
            _codec = CodecUtil.Codec(builder.SerializerFormat);
            if (!string.IsNullOrEmpty(builder.ServiceGroup))
            {
                _router.SetServiceGroup(builder.ServiceGroup);
            } 
            // HandleError lets the HTTP layer report failures with this client as sender, or throw
            // when there is no handler.
            _http = new HttpLayer(Logger, _router, builder.RestSettings ?? new HttpRestSettings(), _codec, _tokenHolder, _userAgentString, new HandleError(this));
            _webSocketSettings = builder.WebsocketSettings;
            _handlers = CreateMessageHandlerMapping();
            _wsPersistentState = new WebsocketPersistent(builder.WebsocketMessageLogging);

            _counters = new CountersBuffer(this, builder.MaxMetricsBatchSize);
            if (builder.EmitMetricsIntervalSec > 0)
            {
                _counterMetricsEmitTimer = new System.Timers.Timer
                {
                    Interval = 1000 * builder.EmitMetricsIntervalSec,
                    AutoReset = true
                };
                // The async lambda on the timer event runs EmitMetrics without anyone awaiting it.
                // AutoReset keeps the timer firing every interval until Shutdown disposes it.
                _counterMetricsEmitTimer.Elapsed += async (sender, args) => { await EmitMetrics(); };
                _counterMetricsEmitTimer.Start();
            }
            // Default provider; replacing CurrentGameId changes which id metrics are tagged with.
            CurrentGameId = () => (_currentGameId);
            _sequentialQueries = builder.SequentialQueries;
            // Points the Timers clock at server time when it is known, falling back to
            // DateTimeProvider.Now.
            Timers.GetTime = () => CurrentServerTime ?? DateTimeProvider.Now;
        }

        public string ServiceGroup => _router.ServiceGroup;

        /// <summary>
        /// Starts a fresh connection: clears queued outgoing messages, restarts the outbound
        /// sequence at 1 and the reconnect count at 0, then continues through ReconnectAsync.
        /// </summary>
        public async Task ConnectAsync(ConnectedHandler connectionCallback, ConnectionErrorHandler failure)
        {
            Logger.Log("Attempting Connection with " + _tokenHolder.Jwt?.AccountId);
            _wsPersistentState.OutgoingMessageQueue.Clear();
            _wsPersistentState.NextOutboundMessageSequenceNumber = 1;
            _wsPersistentState.SessionReconnectNumber = 0;
            await ReconnectAsync(connectionCallback, failure);
        }

        /// <summary>
        /// Sets status to Reconnecting, closes any existing wrapper, then builds and opens a new
        /// one wired to Dispatch, the status and disconnect callbacks, and the metrics counter.
        /// With no token held it sets ReconnectFailed and throws InvalidOperationException. An open
        /// failure goes to the failure callback with GENERIC, and the success callback is not
        /// called.
        /// </summary>
        private async Task ReconnectAsync(ConnectedHandler connectionCallback, ConnectionErrorHandler failure)
        {
            if (_tokenHolder.Jwt == null)
            {
                ChangeNetworkStatus(NetworkStatus.ReconnectFailed);
                throw new InvalidOperationException("Must be registered/authed before connecting");
            }
            ChangeNetworkStatus(NetworkStatus.Reconnecting);
            if (_ws != null)
            {
                await _ws.CloseAsync(false);
            }
            // Checked before the new wrapper is created; a SessionStart is sent after opening only
            // when the session changed.
            var sessionChanged = _tokenHolder.CheckIfSessionChanged();
            _ws = new WebsocketWrapper(Logger, _router, _tokenHolder, Dispatch, _codec, _webSocketSettings, _wsPersistentState, ChangeNetworkStatus, ReportDisconnectRationale, serverTimeAvailable, IncrementMetric, _userAgentString);
            try
            {
                await _ws.OpenAsync();
            }
            catch (Exception e)
            {
                try
                {
                    failure?.Invoke(this, new ErrorResponse(new ServiceError((int) ServiceErrorCode.GENERIC, "Unable to connect to websocket server"), Exceptions.Cleanup(e)));
                }
                catch (Exception ex)
                {
                    Logger.Error($"Exception in ConnectAsync failure callback:\n{ex}");
                }
                return;
            }
            
            if (sessionChanged)
            {
                // Device id, device type and platform are added first, followed by each builder
                // session field.
                var start = new SessionStart(_tokenHolder.AccountData).WithField("device_id", _deviceInfo.DeviceId).WithField("device_type", _deviceInfo.DeviceType).WithField("os_platform", _deviceInfo.OsPlatform);
                foreach (var entry in _sessionFields)
                {
                    start.WithField(entry.Key, entry.Value);
                }
                SendSessionStart(start);
            }

            // Callback exceptions are logged, so they never surface as a connect failure.
            try
            {
                connectionCallback?.Invoke(this);
            }
            catch (Exception e)
            {
                Logger.Error($"Exception in ConnectAsync success callback:\n{e}");
            }
        }
        
        /// <summary>
        /// Clears _ws before closing, so later token calls skip the websocket send. Returns a
        /// completed task when there is no connection.
        /// </summary>
        public Task DisconnectAsync()
        {
            Logger.Log("Closing connection for " + _tokenHolder.Jwt?.AccountId);
            if (_ws == null) return Task.CompletedTask;
            var closing = _ws;
            _ws = null;
            return closing.CloseAsync(true);
        }

        /// <summary>
        /// Passes the recorded websocket events to the consumer. If dumping throws, the error text
        /// goes to the consumer, or to the log when the consumer is null.
        /// </summary>
        public void DumpWebsocketEvents(Action<string> consumer)
        {
            try
            {
                _wsPersistentState.DumpEvents(consumer);
            }
            catch (Exception e)
            {
                if (consumer != null)
                {
                    consumer($"DumpWebsocketEvents failed to dump state: {e.Message}");
                }
                else
                {
                    Logger.Error("DumpWebsocketEvents consumer is null");
                }
            }
        }
        
        /// <summary>
        /// Debug hook that forwards a simulated network event to the current wrapper. Any exception
        /// is logged, including the one raised when no wrapper exists.
        /// </summary>
        public void _Debug_InjectNetworkEvent(InjectedNetworkEvent type)
        {
            try
            {
                _ws.InjectNetworkEvent(type);
            }
            catch (Exception e)
            {
                Logger.Error($"Exception in InjectNetworkEvent call:\n{e}");
            }
        }
        
        /// <summary>
        /// Debug hook that installs a one-shot action in the persistent state's reconnect-delay
        /// slot. It logs an error when a pending non-empty delay is replaced by another non-empty
        /// one. The installed wrapper first resets the slot to DO_NOTHING, so later reads see
        /// nothing pending, then calls the action and logs anything it throws.
        /// </summary>
        public void _Debug_DelayNextReconnect(Action untilCompleted)
        {
            if (_wsPersistentState.InjectedReconnectDelay != DO_NOTHING && untilCompleted != DO_NOTHING)
            {
                Logger.Error("Overwriting a DelayNextReconnect before it was utilized!");
            }
            
            System.Threading.Interlocked.Exchange(ref _wsPersistentState.InjectedReconnectDelay, () => {
                System.Threading.Interlocked.Exchange(ref _wsPersistentState.InjectedReconnectDelay, DO_NOTHING);
                try
                {
                    untilCompleted();
                }
                catch (Exception e)
                {
                    Logger.Error($"The DelayNextReconnect callback threw an exception:\n{e}");
                }
            });
        }
        
        /// <summary>
        /// Overload for endpoints that take no request body.
        /// </summary>
        private async Task SucceedOrFail<TResponse>(string api, ResponseHandler<TResponse> success, ErrorHandler failure) where TResponse : class
        {
            await SucceedOrFail(api, null, success, failure);
        }

        /// <summary>
        /// Gate for most endpoints. It returns early after reporting a missing or expired token;
        /// otherwise it posts the payload and hands any non-null result to the success handler. The
        /// failure handler is passed on to the HTTP layer.
        /// </summary>
        private async Task SucceedOrFail<TResponse>(string api, object payload, ResponseHandler<TResponse> success, ErrorHandler failure) where TResponse : class
        {
            if (JwtIsInvalid(failure)) return;
            var result = await _http.CallApiAsync<TResponse>(api, payload, failure);
            InvokeSuccess(result, success);
        }

        /// <summary>
        /// Ungated pass-through: no token check is made here, so callers that need one make it
        /// themselves.
        /// </summary>
        protected async Task<TResponse> CallApiAsync<TResponse>(string api, object payload, ErrorHandler failure = null) where TResponse : class
        {
            return await _http.CallApiAsync<TResponse>(api, payload, failure);
        }

        /// <summary>
        /// Returns true when the call yields a non-null body; used for endpoints whose response
        /// content is not needed.
        /// </summary>
        private async Task<bool> CallApiAsync(string api, object payload, ErrorHandler failure = null)
        {
            return await _http.CallApiAsync<object>(api, payload, failure) != null;
        }

        /// <summary>
        /// Records the reason before notifying, so ClosedReason is already current inside
        /// OnDisconnect. Callback exceptions are logged.
        /// </summary>
        private void ReportDisconnectRationale(DisconnectRationale rationale)
        {
            ClosedReason = rationale;
            try
            {
                OnDisconnect?.Invoke(rationale);
            }
            catch (Exception e)
            {
                Logger.Error($"Exception in OnDisconnect callback:\n{e}");
            }
        }

        /// <summary>
        /// Passed to each websocket wrapper as its status callback; repeated identical statuses are
        /// ignored.
        /// </summary>
        private void ChangeNetworkStatus(NetworkStatus newStatus)
        {
            if (newStatus == Status) return;
            Status = newStatus;
            try
            {
                OnNetworkStatusChange?.Invoke(newStatus);
            }
            catch (Exception e)
            {
                Logger.Error($"Exception in OnNetworkStatusChange callback:\n{e}");
            }
        }

        /// <summary>
        /// A null result never reaches the success handler. Exceptions from the handler are logged
        /// so they do not escape into the HTTP or websocket path.
        /// </summary>
        private void InvokeSuccess<T>(T result, ResponseHandler<T> success) where T : class
        {
            if (result == null) return;
            try
            {
                success?.Invoke(this, result);
            }
            catch (Exception e)
            {
                Logger.Error($"Exception in ResponseHandler callback:\n{e}");
            }
        }

        /// <summary>
        /// With no failure handler, the error is thrown as a ServiceErrorException carrying the
        /// response status code, so callers that omit the handler must catch it.
        /// </summary>
        private void InvokeFailure(HttpResponseMessage response, ErrorHandler failure, ErrorResponse error)
        {
            if (failure == null)
            {
                throw new ServiceErrorException(response.StatusCode, error);
            }
            failure(this, response, error);
        }

        /// <summary>
        /// Unlike InvokeFailure, a missing handler means the error is dropped silently.
        /// </summary>
        private void BadInputFailure(ErrorHandler failure, string message)
        {
            if (failure == null) return;
            failure(this, 
                new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest),
                new ErrorResponse((int)ServiceErrorCode.BAD_INPUT, message));
        }

        /// <summary>
        /// Returns true after reporting NO_CREDENTIALS when no token is held, or REFRESH_REQUIRED
        /// when the token is not current. Because InvokeFailure throws without a handler, a caller
        /// passing a null handler gets an exception instead of true.
        /// </summary>
        private bool JwtIsInvalid(ErrorHandler failure)
        {
            if (_tokenHolder.Jwt == null)
            {
                InvokeFailure(new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized), failure,
                    new ErrorResponse((int) ServiceErrorCode.NO_CREDENTIALS, "Missing credentials"));
                return true;
            }
            if (!_tokenHolder.JwtIsCurrent())
            {
                InvokeFailure(new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized), failure,
                    new ErrorResponse((int) ServiceErrorCode.REFRESH_REQUIRED, "credentials have expired"));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops metric emission, then blocks the calling thread until the websocket close
        /// finishes; pending counters are not sent first.
        /// </summary>
        public void Shutdown()
        {
            _counterMetricsEmitTimer?.Dispose();
            DisconnectAsync().Wait();
        }

        public void Dispose() => Shutdown();

        /// <summary>
        /// One queued query whose TaskCompletionSource completes once its callback has run. The
        /// wrapped handlers call the caller's handler, complete the task and advance the queue. The
        /// queue advances only from these two callbacks.
        /// </summary>
        private class SequentialQuery : TaskCompletionSource<bool>
        {
            private readonly string queryId;
            private readonly byte[] gameContext;

            private readonly ResponseHandler<QueryResponse> success;
            private readonly ErrorHandler failure;
            /// <summary>
            /// Guards against starting the same query twice when two paths peek the same head.
            /// </summary>
            private volatile bool inProgress = false;

            public SequentialQuery(string queryId, byte[] gameContext,
                ResponseHandler<QueryResponse> originalOnSuccess,
                ErrorHandler originalOnFailure,
                Client friend)
            {
                this.queryId = queryId;
                this.gameContext = gameContext;
                // The user's handler runs first, with its exceptions logged by InvokeSuccess; then
                // the task completes and the next query starts.
                success = (IClient sdk, QueryResponse msg) =>
                {
                    friend.InvokeSuccess(msg, originalOnSuccess);
                    TrySetResult(true);
                    friend.QueryNextInSequence();
                };
                failure = (IClient sdk, HttpResponseMessage response, ErrorResponse err) =>
                {
                    try
                    {
                        // Without a handler the error fails this query's task, as the direct call
                        // would throw it.
                        if (originalOnFailure == null) TrySetException(new ServiceErrorException(response.StatusCode, err));
                        else originalOnFailure(sdk, response, err);
                    }
                    catch (Exception e)
                    {
                        sdk.Logger.Error("Exception in ErrorHandler callback: " + e);
                    }
                    finally
                    {
                        // Runs even when the user's handler throws, so the queue always advances
                        // after a failure. After TrySetException, this TrySetResult has no effect.
                        TrySetResult(true);
                        friend.QueryNextInSequence();
                    }
                };
            }

            /// <summary>
            /// The lock and flag make check-and-set atomic, so concurrent calls from
            /// DoSequentialQueries and QueryNextInSequence start the query only once. The task
            /// returned by QueryAsyncDirect is not awaited; completion is seen only through the
            /// wrapped callbacks.
            /// </summary>
            public void TryInitiateQuery(Client friend)
            {
                lock (success)
                {
                    if (inProgress)
                    {
                        return;
                    }
                    inProgress = true;
                }
                friend.QueryAsyncDirect(queryId, gameContext, success, failure);
            }
        }


        /// <summary>
        /// Error router given to the HTTP layer. It calls the handler with this client as sender,
        /// or throws ServiceErrorException when there is no handler.
        /// </summary>
        internal class HandleError 
        {
            private readonly Client _sdk;

            public HandleError(Client sdk)
            {
                _sdk = sdk;
            }

            public void HandleOrThrow(ErrorHandler handler, HttpResponseMessage response, ErrorResponse error)
            {
                if (handler == null)
                {
                    throw new ServiceErrorException(response.StatusCode, error);
                }
                handler(_sdk, response, error);
            }
        }
    }
}
