/*
 * Describes an incoming friend request: the other account's id and screen name, a list of its
 * profile key-value pairs, and a SignedAccountId. All four fields are readonly, but the profile
 * list is the caller's own and its entries can still change.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Profile;

namespace ClientNetworking.Models.Friend
{
    public class FriendRequestReceivedNotification
    {
        public readonly string ptcsAccountId;
        public readonly string screenName;
        public readonly List<ProfileKeyValue> friendProfileData;
        public readonly SignedAccountId signedAccountId;

        public FriendRequestReceivedNotification(string ptcsAccountId, string screenName, 
            List<ProfileKeyValue> friendProfileData, SignedAccountId signedAccountId)
        {
            this.ptcsAccountId = ptcsAccountId;
            this.screenName = screenName;
            this.friendProfileData = friendProfileData;
            this.signedAccountId = signedAccountId;
        }
    }
}
