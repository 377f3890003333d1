/*
 * Accepts a direct match invitation by pairing it with a transaction id and a context byte array.
 * The invitation object and the array are both stored by reference.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClientNetworking.Models.Matchmaking
{
    public class AcceptDirectMatch
    {
        public readonly long txid;
        public readonly DirectMatchInvitation invitation;
        public readonly byte[] context;

        public AcceptDirectMatch(long txid, DirectMatchInvitation invitation, byte[] context)
        {
            this.txid = txid;
            this.invitation = invitation;
            this.context = context;
        }
    }
}
