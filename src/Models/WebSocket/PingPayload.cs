/*
 * Ping body holding a message and its send time. One constructor stamps the current time, and the
 * other keeps a time it is given.
 */
namespace ClientNetworking.Models.WebSocket
{
    using System;

    public class PingPayload
    {
        public string message;
        public long timeSent;

        public PingPayload(string message)
        {
            this.message = message;
            // Epoch milliseconds, as every reader of timeSent takes it.
            this.timeSent = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Newtonsoft uses this constructor, so deserialized pings keep the timeSent they carried
        /// instead of being stamped with the current time.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public PingPayload(string message, long timeSent)
        {
            this.message = message;
            this.timeSent = timeSent;
        }
    }
}
