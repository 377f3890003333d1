/*
 * Carries an external token, an account guid and a list of profile keys. The constructor stores
 * the caller's list itself, so later edits to that list show here.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendAcceptedRequest
    {
        public readonly string externalToken;
        public readonly string ptcsAccountGuid;
        public readonly List<string> profileKeys;

        public FriendAcceptedRequest(string externalToken, string ptcsAccountGuid, List<string> profileKeys)
        {
            this.externalToken = externalToken;
            this.ptcsAccountGuid = ptcsAccountGuid;
            this.profileKeys = profileKeys;
        }
    }
}
