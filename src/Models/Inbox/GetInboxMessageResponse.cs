/*
 * Wraps one InboxMessageInfo. That object describes a message's id, sender and recipient, its
 * type, a string-to-string data map, and its creation, expiry, received and seen times, each held
 * as a long.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

#pragma warning disable 1591

namespace ClientNetworking.Models.Inbox
{
    public class GetInboxMessageResponse
    {
        public InboxMessageInfo inboxMessageInfo;
    }

    public class InboxMessageInfo
    {
        public string messageId;
        public string senderId;
        public string recipientId;
        public long expiresOn;
        public long createdOn;
        public InboxMessageType type;
        public Dictionary<string, string> data;
        public long receivedOn;
        public long seenOn;
    }
}
