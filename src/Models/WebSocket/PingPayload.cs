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
            // Ticks count 100-ns units of local time, not Unix milliseconds.
            this.timeSent = DateTime.Now.Ticks;
        }

        public PingPayload(string message, long timeSent)
        {
            this.message = message;
            this.timeSent = timeSent;
        }
    }
}
