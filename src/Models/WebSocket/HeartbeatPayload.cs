namespace ClientNetworking.Models.WebSocket
{
    using System;

    public class HeartbeatPayload
    {
        public long timeSent;

        public HeartbeatPayload()
        {
            // Ticks count 100-ns units of local time, not Unix milliseconds.
            this.timeSent = DateTime.Now.Ticks;
        }

        public HeartbeatPayload(long timeSent)
        {
            this.timeSent = timeSent;
        }
    }
}
