/*
 * Reports that a friend went online or offline. It carries the account id, a second account id,
 * the screen name and the new online state, all readonly.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendOnlineStatusNotification
    {
        public readonly string accountId;
        public readonly string ptcsAccountId;
        public readonly string screenName;
        public readonly bool online;

        public FriendOnlineStatusNotification(string accountId, string ptcsAccountId, string screenName, bool online)
        {
            this.accountId = accountId;
            this.ptcsAccountId = ptcsAccountId;
            this.screenName = screenName;
            this.online = online;
        }
    }
}
