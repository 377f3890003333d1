/*
 * One batch of inbox messages, a flag saying more exist, and a pagination key.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Inbox
{
    public class LatestInboxMessagesResponse
    {
        public List<InboxMessageInfo> inboxMessages;
        public bool hasMoreMessages;
        public string paginationContinueKey;
    }
}
