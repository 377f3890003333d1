/*
 * Carries only the message string from blocking a friend request.
 */
namespace ClientNetworking.Models.Friend
{
    public class BlockFriendRequestResponse
    {
        public string message;
    }
}
