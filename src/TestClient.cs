/*
 * Test-only Client subclass with hooks to force a socket reconnect, log a snapshot of client
 * state, and expire the session token through a test endpoint. It relies on the base class's
 * socket and API-call members.
 */
namespace ClientNetworking
{
    using System.Threading.Tasks;
    using Models.Account;
    using Socket;

    /// Test Client wrapper
    internal class TestClient : Client
    {
        internal TestClient(ClientBuilder builder, string clientId) : base (builder, clientId)
        {}

        public async Task ForceReconnectAsync(int reconnectDelayMillis)
        {
            // Closing without a disconnect frame drops the socket with no STOMP goodbye, and the
            // socket is reopened only after reconnectDelayMillis.
            await _ws.CloseAsync(sendDisconnectFrame: false);
            await Task.Delay(reconnectDelayMillis);
            await _ws.OpenAsync();
        }

        public void DumpState()
        {
            var state =
                "Client: [[" + string.Format("ClientId: {0}, CurrentRegion: {1}, NetworkStatus: {2}, ", ClientId, CurrentRegion, Status) +
                string.Format("PlatformSessionId: {0}, IsConnected: {1}, ", PlatformSessionId, IsConnected) +
                string.Format("TimeTravelOffset: {0}", TimeTravelOffset) +
                         "]]";
            // Each dump is prefixed with the local time in the sortable date-time pattern, so log
            // lines order by time.
            Logger.Log("[" + System.DateTime.Now.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.SortableDateTimePattern) + "] " + state);
            // The null check skips the socket dump when no socket has been created.
            _ws?.DumpState();
        }

        public async Task<TokenResponse> ExpireToken()
        {
            return await CallApiAsync<TokenResponse>("/account/v1/external/test/token/expire", null);
        }
    }
}
