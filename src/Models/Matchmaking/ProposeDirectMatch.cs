/*
 * Proposes a direct match to one account, given by signed account id, along with a transaction id
 * and a context byte array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClientNetworking.Models.Matchmaking
{
    public class ProposeDirectMatch
    {
        public readonly long txid;
        public readonly SignedAccountId targetAccountId;
        public readonly byte[] context;

        public ProposeDirectMatch(
            long txid,
            SignedAccountId targetAccountId,
            byte[] context)
        {
            this.txid = txid;
            this.targetAccountId = targetAccountId;
            this.context = context;
        }
    }
}
