/*
 * Announces that a friend was removed, giving that friend's account id and screen name as readonly
 * values.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendRemovedNotification
    {
        public readonly string ptcsAccountId;
        public readonly string screenName;

        public FriendRemovedNotification(string ptcsAccountId, string screenName)
        {
            this.ptcsAccountId = ptcsAccountId;
            this.screenName = screenName;
        }
    }
}
