/*
 * Describes one friend: ids, screen name, profile entries, online flag and signed account id.
 * ToString flattens all of them into one bracketed line for logs.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Profile;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendInfo
    {
        public string friendshipId;
        public string friendAccountId;
        public string friendScreenName;
        public List<ProfileKeyValue> friendProfileData;
        /// <summary>
        /// Binds the JSON key online to this field, since its C# name differs.
        /// </summary>
        [JsonProperty("online")]
        public bool isOnline;
        public SignedAccountId signedAccountId;

        public override string ToString()
        {
            // Profile entries are rendered through Utils.DumpList; the other fields are inserted
            // as they are, each in its own bracketed pair.
            return "FriendInfo(" +
                   "[friendshipId:" + friendshipId + "]" +
                   "[friendAccountId:" + friendAccountId + "]" +
                   string.Format("[friendScreenName:{0}][isOnline:{1}][signedAccountId:{2}]", friendScreenName, isOnline, signedAccountId) +
                   "[friendProfileData:" + Utils.DumpList(friendProfileData) + "]" +
                   ")";
        }
    }
}
