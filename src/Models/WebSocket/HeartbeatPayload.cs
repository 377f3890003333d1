namespace ClientNetworking.Models.WebSocket
{
    using System;

    public class HeartbeatPayload
    {
        public long timeSent;

        public HeartbeatPayload()
        {
            // Epoch milliseconds, as every reader of timeSent takes it.
            this.timeSent = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public HeartbeatPayload(long timeSent)
        {
            this.timeSent = timeSent;
        }
    }
}
