/*
 * Contract enum with explicit sbyte values 0 to 3, mapped by name in InboxMessageTypeConverter.
 */
namespace com.daldedor.studio.contracts.client_inbox
{
    public enum InboxMessageType : sbyte
    {
        CSR_GRANT = 0,
        FRIEND_REQUEST = 1,
        MATCH_REQUEST = 2,
        GENERAL = 3
    }
}
