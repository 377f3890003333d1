/*
 * Reports cancelled matchmaking, naming the run only by its transaction id.
 */
namespace ClientNetworking.Models.Matchmaking
{
    public class MatchmakingCancelled
    {
        public readonly long txid;

        public MatchmakingCancelled(long txid)
        {
            this.txid = txid;
        }
    }
}
