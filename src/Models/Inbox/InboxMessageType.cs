/*
 * The model's message type, filled from the contract enum by InboxMessageTypeConverter.
 */
namespace ClientNetworking.Models.Inbox
{
    public enum InboxMessageType : sbyte
    {
        CSR_GRANT,
        FRIEND_REQUEST,
        MATCH_REQUEST,
        GENERAL
    }
}
