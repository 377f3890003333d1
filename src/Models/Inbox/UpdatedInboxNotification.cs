/*
 * Turns a FlatBuffers-encoded inbox update notification into a small model that holds only the
 * message id, readonly after construction.
 */
using Google.FlatBuffers;

namespace ClientNetworking.Models.Inbox
{
    public class UpdatedInboxNotification
    {
        public readonly string messageId;
        public UpdatedInboxNotification(string messageId)
        {
            this.messageId = messageId;
        }

        public static UpdatedInboxNotification ReadFb(ByteBuffer bytes)
        {
            // Reads the root table from the buffer's current position; of all the table's fields,
            // only MessageId is taken.
            var clientNotification = com.daldedor.studio.contracts.client_inbox.UpdatedInboxNotification.GetRootAsUpdatedInboxNotification(bytes);
            return new UpdatedInboxNotification(
                clientNotification.MessageId
            );
        }
    }
}
