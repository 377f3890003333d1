/*
 * Stores the id of the inbox message to mark as received, readonly after construction.
 */
namespace ClientNetworking.Models.Inbox
{
    public class MarkReceivedRequest
    {
        public readonly string messageId;

        public MarkReceivedRequest(string messageId)
        {
            this.messageId = messageId;
        }
    }
}
