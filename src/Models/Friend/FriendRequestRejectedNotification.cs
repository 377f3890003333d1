/*
 * Identifies, by account id and screen name, the account involved in a rejected friend request;
 * both fields are readonly.
 */
namespace ClientNetworking.Models.Friend
{
    public class FriendRequestRejectedNotification
    {
        public readonly string ptcsAccountId;
        public readonly string screenName;

        public FriendRequestRejectedNotification(string ptcsAccountId, string screenName)
        {
            this.ptcsAccountId = ptcsAccountId;
            this.screenName = screenName;
        }
    }
}
