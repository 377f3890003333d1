/*
 * Starts matchmaking with a transaction id and a context byte array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClientNetworking.Models.Matchmaking
{
    public class BeginMatchmaking
    {
        public readonly long txid;
        public readonly byte[] context;

        public BeginMatchmaking(long txid, byte[] context)
        {
            this.txid = txid;
            this.context = context;
        }
    }
}
