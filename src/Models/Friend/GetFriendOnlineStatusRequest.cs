/*
 * Identifies one account by its guid string for an online-status query, alongside an external
 * token; both fields are readonly.
 */
namespace ClientNetworking.Models.Friend
{
    public class GetFriendOnlineStatusRequest
    {
        public readonly string ptcsAccountGuid;
        public readonly string externalToken;

        public GetFriendOnlineStatusRequest(string ptcsAccountGuid, string externalToken)
        {
            this.ptcsAccountGuid = ptcsAccountGuid;
            this.externalToken = externalToken;
        }
    }
}
