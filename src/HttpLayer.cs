/*
 * Sends each REST call as a POST of a codec-serialized payload, retries failures marked retryable,
 * and turns the outcome into a typed response or a call on the client's error handler.
 * CallApiAsync first resolves a regional route while the router still holds the global one.
 * MakeApiCallAsync then serializes once and repeats MakeApiCall until success, a non-retryable
 * error or a retry limit. Each MakeApiCall does one exchange: it adds user-agent, auth and
 * service-group headers, copies the body into a pooled buffer, and applies any refreshed JWT to
 * the shared TokenHolder. It then decodes the typed body or an ErrorResponse.
 */
using ClientNetworking.Codecs;
using ClientNetworking.Models;
using ClientNetworking.Models.Routing;
using ClientNetworking.Util;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ClientNetworking
{
    /// <summary>
    /// Each constructor sets only one of Response or Error; a null HttpResponse means no usable
    /// HTTP response came back.
    /// </summary>
    internal readonly struct ApiResponse<TResponse> where TResponse : class
    {
        public readonly TResponse Response;
        public readonly HttpResponseMessage HttpResponse;
        public readonly ErrorResponse Error;
        public readonly bool IsRetryable;

        public ApiResponse(TResponse response, HttpResponseMessage httpResponse)
        {
            Response = response;
            HttpResponse = httpResponse;
            Error = null;
            IsRetryable = false;
        }

        public ApiResponse(ErrorResponse error, HttpResponseMessage httpResponse)
        {
            Response = null;
            HttpResponse = httpResponse;
            Error = error;
            // A failure is retryable when there was no HTTP response (transport exception or short
            // 502), when the status is 503, or when the server's first error carries RetryRequest.
            IsRetryable = httpResponse == null || httpResponse.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable || error.FirstError.code == ErrorCodes.RetryRequest;
        }
    }

    public class HttpRestSettings
    {
        /// <summary>
        /// Applied as HttpClient.Timeout, so it limits each single attempt, while HttpRetryTimeout
        /// bounds the window in which new retries may start.
        /// </summary>
        public TimeSpan DefaultHttpTimeout = TimeSpan.FromSeconds(30);
        public TimeSpan HttpRetryTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Counts retries after the first attempt, so the default of 5 allows up to 6 requests.
        /// </summary>
        public int MaxHttpRetries = 5;
        public TimeSpan HttpRetryDelay = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Becomes the handler's per-server connection limit, or the process-wide
        /// ServicePointManager limit where the handler does not support that property.
        /// </summary>
        public int MaxConcurrentRequests = 5;
    }

    public class WebSocketSettings
    {
        /// <summary>
        /// ConnectAttemptTimeout limits one open; ReconnectTimeout limits the whole retry loop.
        /// The monitor checks the socket every 5 s, so the heartbeat values sit above that.
        /// </summary>
        public TimeSpan ConnectAttemptTimeout = TimeSpan.FromSeconds(10);
        public TimeSpan ReconnectTimeout = TimeSpan.FromSeconds(60);
        public TimeSpan HeartbeatTimeout = TimeSpan.FromSeconds(20);
        public TimeSpan InactivityHeartbeat = TimeSpan.FromSeconds(10);
        public bool StifleHeartbeat = false;
    }

    internal class HttpLayer
    {
        private readonly IClientLogger _logger;       
        private readonly HttpRestSettings _restSettings;
        private readonly HttpRouter _router;
        private readonly ICodec _codec;
        private readonly TokenHolder _tokenHolder;
        private readonly string _userAgent;
        private readonly Client.HandleError _handleError;

        private readonly HttpClient _http;
        /// <summary>
        /// Serializes route discovery, so concurrent calls that all see the global route trigger
        /// only one route query.
        /// </summary>
        private readonly SemaphoreSlim _routeSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cast to TResponse and returned for object-typed calls whose OK response decoded to
        /// nothing, so those callers get a non-null success marker.
        /// </summary>
        private readonly object _successResponse = new object();

        public HttpLayer(IClientLogger logger, HttpRouter router, HttpRestSettings restSettings, ICodec codec, TokenHolder tokenHolder, string userAgent, Client.HandleError handleError)
        {
            _logger = logger;
            _router = router;
            _restSettings = restSettings;
            _codec = codec;
            _tokenHolder = tokenHolder;
            _userAgent = userAgent;
            _handleError = handleError;

            _http = CreateHttpClient(_restSettings);
        }

        public async Task<TResponse> CallApiAsync<TResponse>(string api, object payload, ErrorHandler failure = null) where TResponse : class
        {
            // Rejects paths without a leading slash before any routing or network work is done.
            if (!api.StartsWith("/"))
            {
                throw new ArgumentException("The service url must start with '/'");
            }

            // While the router still holds the stage's global route, a regional route is resolved
            // first; EstablishRouteAsync checks this again under its lock.
            if (_router.RouteNeeded())
            {
                try
                {
                    await EstablishRouteAsync();
                } 
                catch (Exception e)
                {
                    // Route failures go to the same handler as API errors, with status 424 and
                    // UserRoutingFailed. If the handler returns instead of throwing, the request
                    // still goes out on whatever route the router holds.
                    _handleError.HandleOrThrow(failure, new HttpResponseMessage(HttpStatusCode.FailedDependency), new ErrorResponse(ErrorCodes.UserRoutingFailed, e.Message, e));
                }
            }

            Uri url = _router.UrlForApi(api);
            return await MakeApiCallAsync<TResponse>(url, payload, failure);
        }

        private async Task<TResponse> MakeApiCallAsync<TResponse>(Uri requestUrl, object payload, ErrorHandler failure = null) where TResponse : class
        {
            // Set once the handler has the error, so a handler that throws is not called again below.
            bool reported = false;
            try
            {
                // The payload is serialized once, and the same buffer is resent on every retry.
                using (ReusableBuffer payloadBuffer = _codec.Serialize(payload))
                {
                    long startTime = Utils.CurrentTimeMS();
                    int retryAttempts = 0;
                    while (true)
                    {
                        ApiResponse<TResponse> response = await MakeApiCall<TResponse>(requestUrl, payloadBuffer);
                        if (response.Response != null)
                        {
                            return response.Response;
                        }
                        // An OK reply that decoded to null counts as success only when the caller
                        // asked for object.
                        if (typeof(TResponse) == typeof(object) && response.Error == null && response.HttpResponse.StatusCode == HttpStatusCode.OK)
                        {
                            return (TResponse)_successResponse;
                        }
                        else
                        {
                            // Example with defaults: a retryable failure is retried after a 1 s
                            // delay. After the sixth failed request retryAttempts is 5 and the
                            // loop stops, or sooner once 30 s have passed since the first attempt.
                            // Elapsed time is checked before the delay, so the last retry can
                            // start up to one delay past the window.
                            if (response.IsRetryable
                                && Utils.CurrentTimeMS() - startTime < _restSettings.HttpRetryTimeout.TotalMilliseconds
                                && retryAttempts < _restSettings.MaxHttpRetries)
                            {
                                retryAttempts++;
                                await Task.Delay(_restSettings.HttpRetryDelay);
                                _logger.Log("Retry attempt " + retryAttempts);
                                continue;
                            }
                            else
                            {
                                reported = true;
                                // A missing HTTP response is reported as 400; if HandleOrThrow
                                // returns rather than throwing, the caller gets null.
                                _handleError.HandleOrThrow(failure, response.HttpResponse ?? new HttpResponseMessage(HttpStatusCode.BadRequest), response.Error);
                                return null;
                            }
                        }
                    }
                }
            } catch (Exception e) when (!reported)
            {
                // Any other exception, such as a serialization failure, is reported as
                // UnknownClientSideError with status 400.
                _logger.Error($"Uncaught exception in API request: '{e}'");
                _handleError.HandleOrThrow(failure, new HttpResponseMessage(HttpStatusCode.BadRequest), new ErrorResponse(ErrorCodes.UnknownClientSideError, e.Message, e));
                return null;
            }
        }

        private async Task<ApiResponse<TResponse>> MakeApiCall<TResponse>(Uri requestUrl, ReusableBuffer payloadBuffer) where TResponse : class
        {
            // A fresh buffer comes from BufferPool for each attempt and is disposed when the
            // attempt ends.
            using (ReusableBuffer receiveBuffer = BufferPool.GetBuffer())
            {
                string responseMediaType;
                HttpResponseMessage response = null;
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, requestUrl);
                    request.Content = MakeHttpContent(payloadBuffer, _codec.GetMediaType());
                    request.Headers.UserAgent.ParseAdd(_userAgent);
                    // Accept names the codec's own media type, while decoding below follows
                    // whatever Content-Type the server actually returns.
                    request.Headers.Accept.TryParseAdd(_codec.GetMediaType().MediaType);
                    _tokenHolder.AddAuthHeader(request);
                    _router.AddHttpHeaders(request);
                    
                    // ResponseHeadersRead returns once headers arrive. The body is then copied
                    // into the pooled buffer only when a Content-Type is present; otherwise the
                    // buffer stays empty.
                    response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    request.Dispose();

                    if (response.Content.Headers.ContentType != null)
                    {
                        responseMediaType = response.Content.Headers.ContentType.MediaType;
                        await response.Content.CopyToAsync(receiveBuffer.Stream);
                        receiveBuffer.Rewind();
                    }
                    else
                    {
                        responseMediaType = null;
                    }
                    
                    // Runs for every response that arrives, including error statuses, so a
                    // refreshed token is stored before the result is inspected.
                    CheckForJwtUpdate(response);
                    response.Dispose();
                }
                catch (Exception ex)
                {
                    // Timeouts and transport errors, and any exception from header setup or the
                    // JWT update, end here with no HttpResponse, which makes them retryable.
                    response?.Dispose();
                    _logger.Error($"Network exception: {ex.Message}");
                    if (ex.InnerException != null)
                    {
                        _logger.Error($"Inner exception: {ex.InnerException.Message}");
                    }
                    return new ApiResponse<TResponse>(new ErrorResponse(ErrorCodes.NetworkExceptionError, ex.Message, ex), null);
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    try
                    {
                        // An empty body gives a null Response, which MakeApiCallAsync accepts as
                        // success only for object-typed calls.
                        TResponse responseModel = (receiveBuffer == null || receiveBuffer.Length == 0) ? null : CodecUtil.Deserialize<TResponse>(responseMediaType, receiveBuffer);
                        return new ApiResponse<TResponse>(responseModel, response);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(
                            $"Could not deserialize {typeof(TResponse).Name} response with status OK and content-type {responseMediaType}: {ex.Message}\n{ex}");
                        return new ApiResponse<TResponse>(new ErrorResponse(ErrorCodes.DeserializationError, ex.Message, ex), response);
                    }
                }

                _logger.Error($"Received {(int)response.StatusCode} {response.StatusCode} for request: {requestUrl}");
                
                // A 502 body under 100 bytes is read as plain text and reported as a network error
                // with no HttpResponse, so it is retried like a transport failure. Longer 502
                // bodies go through normal error decoding.
                if (response.StatusCode == HttpStatusCode.BadGateway && receiveBuffer.Length < 100)
                {
                    string message = receiveBuffer.ReadString();
                    _logger.Log(message);
                    return new ApiResponse<TResponse>(new ErrorResponse(ErrorCodes.NetworkExceptionError, message, null), null);
                }

                try
                {
                    ErrorResponse error = null;
                    // A body with no or an unsupported media type is not decoded; the HTTP reason
                    // phrase then becomes the DeserializationError message.
                    if (responseMediaType != null && CodecUtil.IsSupportedMediaType(responseMediaType))
                    {
                        error = CodecUtil.Deserialize<ErrorResponse>(responseMediaType, receiveBuffer);
                    }
                    if (error == null)
                    {
                        error = new ErrorResponse(ErrorCodes.DeserializationError, response.ReasonPhrase, null);
                    }
                    return new ApiResponse<TResponse>(error, response);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Could not deserialize error response: {ex.Message}\n{ex}");
                    return new ApiResponse<TResponse>(new ErrorResponse(ErrorCodes.DeserializationError, ex.Message, ex), response);
                }
            }
        }

        private async Task EstablishRouteAsync()
        {
            // Callers that queued behind the first route query see the updated route here and
            // return without querying again.
            await _routeSemaphore.WaitAsync();
            if (!_router.RouteNeeded())
            {
                _routeSemaphore.Release();
                return;
            }

            try
            {
                // Calls MakeApiCallAsync directly against the global route URL, so routing never
                // re-enters CallApiAsync; the failure handler only logs the first error's message.
                QueryRouteResponse result = await MakeApiCallAsync<QueryRouteResponse>(_router.RouteQuery(), new QueryRouteRequest(_tokenHolder.AccessKey), (sdk, response, error) =>
                {
                    string detail = error.FirstError.message;
                    _logger.Error("Failed to establish route: " + detail);
                });
                _logger.Log($"route information: {result}");
                _router.UpdateRoute(result);
            }
            finally
            {
                _routeSemaphore.Release();
            }
        }

        private static HttpContent MakeHttpContent(ReusableBuffer payloadBuffer, MediaTypeHeaderValue mediaType)
        {
            if (payloadBuffer == null)
            {
                return null;
            }

            // Only the written segment of the pooled buffer is sent, not the whole backing array.
            ArraySegment<byte> segment = payloadBuffer.ContentSegment;
            HttpContent content = new ByteArrayContent(segment.Array, segment.Offset, segment.Count);
            content.Headers.ContentType = mediaType;
            return content;
        }

        private static HttpClient CreateHttpClient(HttpRestSettings httpRestSettings)
        {
            HttpClientHandler handler = new HttpClientHandler();
            // Matches the gzip Accept-Encoding default header added below, so compressed replies
            // are inflated before decoding.
            handler.AutomaticDecompression = DecompressionMethods.GZip;
            try
            {
                handler.MaxConnectionsPerServer = httpRestSettings.MaxConcurrentRequests;
            }
            catch (System.NotImplementedException)
            {
                // Some runtimes throw NotImplementedException for MaxConnectionsPerServer; this
                // fallback changes the default connection limit for the whole process.
                ServicePointManager.DefaultConnectionLimit = httpRestSettings.MaxConcurrentRequests;
            }

            HttpClient httpClient = new HttpClient(handler);
            httpClient.Timeout = httpRestSettings.DefaultHttpTimeout;
            httpClient.DefaultRequestHeaders.AcceptEncoding.ParseAdd("gzip");
            return httpClient;
        }

        private void CheckForJwtUpdate(HttpResponseMessage response)
        {
            // Only the first X-JWT-UPDATE value is applied, and the stored account data is kept as
            // it was.
            bool success = response.Headers.TryGetValues("X-JWT-UPDATE", out var headerValues);
            if (success)
            {
                foreach (string v in headerValues)
                {
                    _tokenHolder.Update(v, _tokenHolder.AccountData);
                    break;
                }
            }
        }
    }
}
