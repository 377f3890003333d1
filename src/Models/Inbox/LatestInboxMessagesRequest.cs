/*
 * Stores, readonly, a pagination key and a list of groups for a request for inbox messages. The
 * key has the same name as the one returned in LatestInboxMessagesResponse.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Inbox
{
    public class LatestInboxMessagesRequest
    {
        public readonly string paginationContinueKey;
        public readonly List<string> groups;
        public LatestInboxMessagesRequest(string paginationContinueKey, List<string> groups)
        {
            this.paginationContinueKey = paginationContinueKey;
            this.groups = groups;
        }
    }
}
