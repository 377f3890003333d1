namespace ClientNetworking.Models.Friend
{
    /// <summary>
    /// One entry of an online-status answer.
    /// </summary>
    public class OnlineStatus
    {
        // The accountId that a friend request query asked for.
        public readonly string accountId;
        // Whether or not the provided accountId is online.
        public readonly bool isOnline;

        public OnlineStatus(string accountId, bool isOnline)
        {
            this.accountId = accountId;
            this.isOnline = isOnline;
        }
    }
}
