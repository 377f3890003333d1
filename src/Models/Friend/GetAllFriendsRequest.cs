/*
 * Same shape as GetAllFriendRequestsRequest: an external token plus a list of profile key names,
 * kept by reference.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Friend
{
    public class GetAllFriendsRequest
    {
        public readonly string externalToken;
        public readonly List<string> profileKeys;

        public GetAllFriendsRequest(string externalToken, List<string> profileKeys)
        {
            this.externalToken = externalToken;
            this.profileKeys = profileKeys;
        }
    }
}
