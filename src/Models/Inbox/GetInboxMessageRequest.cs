/*
 * Stores the id of the single inbox message to fetch, readonly after construction.
 */
namespace ClientNetworking.Models.Inbox
{
    public class GetInboxMessageRequest
    {
        public readonly string messageId;
        public GetInboxMessageRequest(string messageId)
        {
            this.messageId = messageId;
        }
    }
}
