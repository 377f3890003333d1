/*
 * Converts the client_inbox contract's InboxMessageType into the model enum of the same name. Each
 * case maps a contract member to the model member with the same name, so adding a member to one
 * enum needs a matching member and case in the other. The class is abstract with a single static
 * method, so callers never create an instance.
 */
using com.daldedor.studio.contracts.client_inbox;
using System;

#pragma warning disable 1591

namespace ClientNetworking.Models.Inbox
{
    public abstract class InboxMessageTypeConverter
    {
        /// <summary>
        /// The parameter type is fully qualified because an unqualified InboxMessageType inside
        /// this namespace resolves to the model enum, not the imported contract one.
        /// </summary>
        public static InboxMessageType Transform(com.daldedor.studio.contracts.client_inbox.InboxMessageType clientInboxMessageType)
        {
            switch (clientInboxMessageType)
            {
                case com.daldedor.studio.contracts.client_inbox.InboxMessageType.CSR_GRANT:
                    return InboxMessageType.CSR_GRANT;
                case com.daldedor.studio.contracts.client_inbox.InboxMessageType.FRIEND_REQUEST:
                    return InboxMessageType.FRIEND_REQUEST;
                case com.daldedor.studio.contracts.client_inbox.InboxMessageType.MATCH_REQUEST:
                    return InboxMessageType.MATCH_REQUEST;
                case com.daldedor.studio.contracts.client_inbox.InboxMessageType.GENERAL:
                    return InboxMessageType.GENERAL;
                // Any value outside the four named members, such as (sbyte)7 cast to the contract
                // type, throws ArgumentException.
                default:
                    throw new ArgumentException("Unknown purchase status from the client_inbox contract.");
            }
        }
    }

}
