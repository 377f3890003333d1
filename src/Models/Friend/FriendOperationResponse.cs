/*
 * Holds the single message string returned by a friend operation.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendOperationResponse
    {
        public string message;
    }
}
