/*
 * Carries an external token and an account guid, both fixed at construction by readonly fields.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendAction
    {
        public readonly string externalToken;
        public readonly string ptcsAccountGuid;

        public FriendAction(string externalToken, string ptcsAccountGuid)
        {
            this.externalToken = externalToken;
            this.ptcsAccountGuid = ptcsAccountGuid;
        }
    }
}
