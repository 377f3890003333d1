/*
 * Holds incoming and outgoing friend requests in two public lists.
 */
using System.Collections.Generic;
using System.Linq;
using ClientNetworking.Models.Profile;

namespace ClientNetworking.Models.Friend
{
    public class GetAllFriendRequestsResponse
    {
        public List<FriendRequestInfo> incomingFriendRequests;
        public List<FriendRequestInfo> outgoingFriendRequests;

        /// <summary>
        /// Both lists must be set first, since string.Join throws on a null sequence; each entry is
        /// formatted with its own ToString. With two incoming entries a and b and none outgoing,
        /// the result is GetAllFriendRequestsResponse&lt;incomingFriendRequests: [a, b],
        /// outgoingFriendRequests: []&gt;.
        /// </summary>
        public override string ToString()
        {
            return "GetAllFriendRequestsResponse<incomingFriendRequests: " +
                   "[" + string.Join(", ", this.incomingFriendRequests) + "], " +
                   "outgoingFriendRequests: " +
                   "[" + string.Join(", ", this.outgoingFriendRequests) + "]>";
        }
    }

}
