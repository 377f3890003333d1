/*
 * Carries a transaction id, a matchmaking token, a region and a ticket for joining a game.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClientNetworking.Models.Matchmaking
{
    public class JoinGame
    {
        public readonly long txid;
        public readonly string mmToken;
        public readonly string region;
        public readonly string ticket;

        public JoinGame(long txid, string mmToken, string region, string ticket)
        {
            this.txid = txid;
            this.mmToken = mmToken;
            this.region = region;
            this.ticket = ticket;
        }
        public override string ToString()
        {
            // Prints every field as name: value, e.g. txid: 7, mmToken: t, region: r, ticket: k.
            return $"{nameof(txid)}: {txid}, {nameof(mmToken)}: {mmToken}, {nameof(region)}: {region}, {nameof(ticket)}: {ticket}";
        }
    }
}
