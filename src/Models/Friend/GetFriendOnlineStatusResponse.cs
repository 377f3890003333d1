/*
 * Stores the answer to an online-status query: whether the account named by
 * friendDorbevioAccountGuid is online. Both fields are readonly and set only by the constructor.
 */
namespace ClientNetworking.Models.Friend
{
    public class GetFriendOnlineStatusResponse
    {
        public readonly bool isOnline;
        public readonly string friendDorbevioAccountGuid;

        /// <summary>
        /// The argument is stored in friendDorbevioAccountGuid.
        /// </summary>
        public GetFriendOnlineStatusResponse(bool isOnline, string friendDorbevioAccountGuid)
        {
            this.isOnline = isOnline;
            this.friendDorbevioAccountGuid = friendDorbevioAccountGuid;
        }
    }
}
