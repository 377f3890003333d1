/*
 * Carries the id and screen name of one blocked account.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class BlockedInfo
    {
        public string blockedAccountId;
        public string blockedScreenName;
    }
}
