/*
 * Declares no members, so an instance carries no data.
 */
using ClientNetworking.Models.Friend;

namespace ClientNetworking.Models.Friend
{
    public class RemoveFriendResponse
    {
    }
}
