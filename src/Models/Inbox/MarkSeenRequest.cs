/*
 * Stores the id of the inbox message to mark as seen, readonly after construction.
 */
namespace ClientNetworking.Models.Inbox
{
    public class MarkSeenRequest
    {
        public readonly string messageId;

        public MarkSeenRequest(string messageId)
        {
            this.messageId = messageId;
        }
    }
}
