/*
 * Holds the BlockedInfo list for the blocked-accounts reply; null until assigned.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Friend;

namespace ClientNetworking.Models.Friend
{
    public class GetAllBlockedResponse
    {
        public List<BlockedInfo> blockedInfos;
    }
}
