/*
 * Asks for all friend requests with an external token and a list of profile key names; the list is
 * kept by reference, not copied.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Friend
{
    public class GetAllFriendRequestsRequest
    {
        public readonly string externalToken;
        public readonly List<string> profileKeys;

        public GetAllFriendRequestsRequest(string externalToken, List<string> profileKeys)
        {
            this.externalToken = externalToken;
            this.profileKeys = profileKeys;
        }
    }
}
