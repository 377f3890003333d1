/*
 * Pairs a message type name with its payload string, both fixed at construction.
 */
namespace ClientNetworking.Models.WebSocket
{
    public class GlobalMessage
    {
        public string messageType {get;}

        public string payload {get;}

        public GlobalMessage(string messageType, string payload)
        {
            this.messageType = messageType;
            this.payload = payload;
        }
    }
}
