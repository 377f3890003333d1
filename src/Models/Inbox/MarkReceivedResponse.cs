/*
 * Has no fields; an instance is only the reply to MarkReceivedRequest.
 */
namespace ClientNetworking.Models.Inbox
{
    public class MarkReceivedResponse
    {
    }
}
