/*
 * Announces that a friend request was accepted. It carries the new friend's account id, screen
 * name, profile entries and signed account id. The profile list passed to the constructor is
 * stored as it is, not copied.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Profile;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendRequestAcceptedNotification
    {
        public readonly string ptcsAccountId;
        public readonly string screenName;
        public readonly List<ProfileKeyValue> friendProfileData;
        public readonly SignedAccountId signedAccountId;

        public FriendRequestAcceptedNotification(string ptcsAccountId, string screenName, List<ProfileKeyValue> friendProfileData, SignedAccountId signedAccountId)
        {
            this.ptcsAccountId = ptcsAccountId;
            this.screenName = screenName;
            this.friendProfileData = friendProfileData;
            this.signedAccountId = signedAccountId;
        }
    }
}
