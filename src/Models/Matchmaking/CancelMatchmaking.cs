/*
 * Cancels the matchmaking identified by its transaction id.
 */
namespace ClientNetworking.Models.Matchmaking
{
    public class CancelMatchmaking
    {
        public readonly long txid;

        public CancelMatchmaking(long txid)
        {
            this.txid = txid;
        }
    }
}
