/*
 * Withdraws a direct match. It names the target by signed account id and carries the signed match
 * context the withdrawal refers to.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClientNetworking.Models.Matchmaking
{
    public class CancelDirectMatch
    {
        public readonly SignedAccountId targetAccountId;
        public readonly SignedMatchContext signedMatchContext;

        public CancelDirectMatch(
            SignedAccountId targetAccountId,
            SignedMatchContext signedMatchContext)
        {
            this.targetAccountId = targetAccountId;
            this.signedMatchContext = signedMatchContext;
        }
    }
}
