/*
 * Input for a friend action aimed at one other account, named by guid and screen name, with an
 * external token and a list of profile key names. The fields are readonly, but the key list is the
 * caller's own and is not copied.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Friend
{
    public class NamedFriendAction
    {
        public readonly string externalToken;
        public readonly string ptcsAccountGuid;
        public readonly string ptcsScreenName;
        public readonly List<string> profileKeys;

        public NamedFriendAction(string externalToken, string ptcsAccountGuid, string ptcsScreenName, List<string> profileKeys)
        {
            this.externalToken = externalToken;
            this.ptcsAccountGuid = ptcsAccountGuid;
            this.ptcsScreenName = ptcsScreenName;
            this.profileKeys = profileKeys;
        }
    }
}
