/*
 * Describes one pending friend request: its id, the other account's id, screen name, profile
 * entries and online flag.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Profile;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendRequestInfo
    {
        public string friendRequestId;
        public string friendAccountId;
        public string friendScreenName;
        public List<ProfileKeyValue> friendProfileData;
        public bool online;
        /// <summary>
        /// Marked obsolete, so any use gives a build warning; ToString leaves this field out.
        /// </summary>
        [System.Obsolete("This field is always null for friend requests")]
        public SignedAccountId signedAccountId;

        public override string ToString()
        {
            // Profile entries are joined with commas, and each entry's text comes from
            // ProfileKeyValue.ToString.
            return string.Format(
                "FriendRequestInfo<" +
                "friendRequestId: {0}, " +
                "friendAccountId: {1}, " +
                "friendScreenName: {2}, " +
                "friendProfileData: [{3}], " +
                "online: {4}" +
                ">",
                friendRequestId, friendAccountId, friendScreenName, string.Join(", ", friendProfileData), online);
        }
    }
}
