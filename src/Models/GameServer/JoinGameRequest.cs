/*
 * Carries a ticket for joining a game and an optional signed match context, which defaults to
 * null.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.GameServer
{
    public class JoinGameRequest
    {
        public readonly string ticket;
        public readonly SignedMatchContext matchContext;

        public JoinGameRequest(string ticket, SignedMatchContext matchContext = null)
        {
            this.ticket = ticket;
            this.matchContext = matchContext;
        }
    }
}
